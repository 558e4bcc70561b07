/*
 * Fetches the trending topic strings for one contact bot from the backend. It uses the injected
 * HttpClient with a fresh Bearer token and builds the URL from the ApiUrl setting. On success it
 * reads the top-level "Response" property as a list of strings. On failure it returns a one-item
 * placeholder list instead of null.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

public class TrendingServices : ITrendingServices
{
    private readonly IApiAuthServices _apiAuthServices;
    private readonly IConfiguration _configuration;
    private readonly HttpClient _httpClient;

    public TrendingServices(HttpClient httpClient, IApiAuthServices apiAuthServices, IConfiguration configuration)
    {
        _httpClient = httpClient;
        _apiAuthServices = apiAuthServices;
        _configuration = configuration;
    }

    public async Task<List<string>?> ListTrending(Guid contactBotId)
    {
        _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

        HttpResponseMessage response = await _httpClient.GetAsync(_configuration["ApiUrl"] + "/api/trending/getbottrending?contactBotId=" + contactBotId.ToString());
        // The body is read before the status check, even though the failure path never uses it.
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            // Callers always get a displayable list on an HTTP failure: one message string rather
            // than null or an exception.
            return new List<string> { "Insufficient data for trending topics. Check back later." };
        }

        using JsonDocument doc = JsonDocument.Parse(content);
        // Response must be a JSON array of strings, for example ["pricing","returns"], which gives
        // a two-item list.
        var str = doc.RootElement.GetProperty("Response").ToString();

        return JsonSerializer.Deserialize<List<string>>(str);
    }
}
