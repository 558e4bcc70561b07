/*
 * Wraps the partial-prompt endpoints of the backend API in typed create, read, update, list and
 * delete calls. Each method sends its request through the injected petition handler, then reads
 * one property from the top level of the JSON reply. Create, GetById, Update and GetAll read the
 * "Data" property and turn it into domain objects, while Delete reads the "Success" flag. The
 * class keeps no state beyond the handler, so calls can be made in any order.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

public class PartialPromptApiServices : IPartialPromptApiServices
{
    private readonly IApiPetitionHandler _apiPetitionHandler;

    public PartialPromptApiServices(IApiPetitionHandler apiPetitionHandler)
    {
        _apiPetitionHandler = apiPetitionHandler;
    }

    public async Task<PartialPrompt> Create(PartialPrompt partialPrompt)
    {
        var strResponse = await _apiPetitionHandler.PostAsync("partialPrompt/create", partialPrompt);

        // A null or empty reply yields null before any parsing, so callers must handle null. A
        // reply that is not JSON, or that has no top-level Data property, makes Parse or
        // GetProperty throw instead.
        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        // The raw JSON text of Data is parsed again by JsonSerializer with default options, which
        // are case-sensitive, so the reply's property names must match the casing of the
        // PartialPrompt members.
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<PartialPrompt>(str);
    }

    public async Task<PartialPrompt> GetById(Guid partialPromptId)
    {
        // The id travels in an anonymous object whose member name comes from the parameter name
        // partialPromptId, so renaming the parameter changes what the handler receives.
        var strResponse = await _apiPetitionHandler.GetAsync("partialPrompt/getById",
            new { partialPromptId });

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<PartialPrompt>(str);
    }

    public async Task<PartialPrompt> Update(PartialPrompt partialPrompt)
    {
        var strResponse = await _apiPetitionHandler.PostAsync("partialPrompt/update", partialPrompt);

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<PartialPrompt>(str);
    }

    public async Task<List<PartialPrompt>> GetAll()
    {
        var strResponse = await _apiPetitionHandler.GetAsync("partialPrompt/getAll");

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<List<PartialPrompt>>(str);
    }

    public async Task<bool> Delete(Guid partialPromptId)
    {
        // Deletion goes through GetAsync, not a post, with the id sent in the same shape GetById
        // uses.
        var strResponse = await _apiPetitionHandler.GetAsync("partialPrompt/delete",
            new { partialPromptId });

        // An empty reply counts as a failed delete and returns false instead of null.
        if (string.IsNullOrEmpty(strResponse)) return false;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Success").ToString();

        return JsonSerializer.Deserialize<bool>(str);
    }
}
