using Newtonsoft.Json;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain.Plugins.Compare;
using System.Text.RegularExpressions;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

/// <summary>
/// Provides methods for interacting with plugin-related APIs.
/// </summary>
public class PluginApiServices : IPluginApiServices
{
    /// <summary>
    /// The service handling API petitions.
    /// </summary>
    private IApiPetitionHandler _apiPetitionHandler;

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginApiServices"/> class.
    /// </summary>
    /// <param name="apiPetitionHandler">The service handling API petitions.</param>
    public PluginApiServices(IApiPetitionHandler apiPetitionHandler)
    {
        _apiPetitionHandler = apiPetitionHandler;
    }

    /// <summary>
    /// Gets the comparison file detail for a given message.
    /// </summary>
    /// <param name="messageId">The ID of the message.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the comparison file detail.</returns>
    public async Task<CompareFileDetail> GetCompareFileDetail(Guid messageId)
    {
        // The message id travels with the request. A null or empty body returns null without
        // parsing.
        var response = await _apiPetitionHandler.GetAsync("plugin/CompareDetail", new { messageId });

        if (string.IsNullOrEmpty(response)) return null;
        using JsonDocument doc = JsonDocument.Parse(response);
        // GetProperty throws when the body has no Response property.
        var responseProperty = doc.RootElement.GetProperty("Response");
        // Response holds JSON as an escaped string. Regex.Unescape restores the escaped
        // characters, and each literal "/n" becomes a real newline, before Newtonsoft parses the
        // text into CompareFileDetail.
        var compareFileDetailString = Regex.Unescape(responseProperty.GetString()).Replace("/n", "\n");
        return JsonConvert.DeserializeObject<CompareFileDetail>(compareFileDetailString);
    }
}
