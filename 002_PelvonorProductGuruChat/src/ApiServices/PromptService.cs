/*
 * Sends chat prompts to the backend and brings back enhanced prompts, answers and the default
 * template. EnhancePrompt and GetGuruTemplate unwrap fields from JSON replies. AnswerPrompt
 * instead cleans the prompt text, builds a PromptRequest, and returns the handler's reply string
 * unparsed. The auth state is used only to choose between the authenticated and the anonymous
 * answer endpoints.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

public class PromptService : IPromptService
{
    private IApiPetitionHandler _apiPetitionHandler;
    /// <summary>
    /// Read only in AnswerPrompt, to decide whether the request goes to the anonymous endpoint.
    /// </summary>
    private readonly AuthStateServices _authStateServices;

    public PromptService(AuthStateServices authStateServices, IApiPetitionHandler apiPetitionHandler)
    {
        _authStateServices = authStateServices;
        _apiPetitionHandler = apiPetitionHandler;
    }

    public async Task<Tuple<string, string>> EnhancePrompt(string actualPrompt, string knowledge)
    {
        var strResponse = await _apiPetitionHandler.GetAsync("prompt/enhance", new { actualPrompt, knowledge });

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        // The enhanced text sits two levels deep, under Response.Result. A reply without either
        // property throws.
        var responseProperty = doc.RootElement.GetProperty("Response");
        var result = responseProperty.GetProperty("Result");

        // Every "Prompt:" and every double quote is removed, but surrounding spaces stay: a Result
        // of Prompt: "Write a haiku" becomes " Write a haiku". The original prompt is returned
        // first in the tuple.
        return new Tuple<string, string>(actualPrompt, result.GetString().Replace("Prompt:", "").Replace("\"", ""));
    }

    public async Task<string> AnswerPrompt(string actualPrompt, Guid contactBotId, Guid messageId, List<ChatMsg> messages, bool playground, bool isEmbeded)
    {
        // The prompt is passed through HtmlStringManager.ExtractTextFromHtml before it goes into
        // the request, so the backend receives the helper's output rather than the raw input.
        var prompt = HtmlStringManager.ExtractTextFromHtml(actualPrompt);
        
        var requestObject = new PromptRequest()
        {
            Messages = messages,
            Prompt = prompt,
            MessageId = messageId,
            ContactBotId = contactBotId,
            Playground = playground,
            TokenId = Configurations.TokenId
        };

        var apiEndpoint = "prompt/Answer";

        // When the user is not authenticated, the request is sent to the anonymous embedded
        // endpoint instead of prompt/Answer.
        if(!_authStateServices.IsAuthenticated())
            apiEndpoint = "prompt/AnswerEmbeddedAnonymous";

        // The last argument is "GuruBack" for embedded calls and "GuruFront" otherwise. The reply
        // is returned as is, so callers parse it themselves.
        return await _apiPetitionHandler.PostAsync(apiEndpoint, requestObject, false, isEmbeded ? "GuruBack" : "GuruFront");
    }

    public async Task<string> GetGuruTemplate()
    {
        var apiEndpoint = "prompt/GetGuruTemplate";

        var response = await _apiPetitionHandler.GetAsync(apiEndpoint);
        // An empty template reply returns null without touching the JSON parser.
        if (string.IsNullOrEmpty(response)) return null;
        using JsonDocument doc = JsonDocument.Parse(response);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<string>(str);
    }
}
