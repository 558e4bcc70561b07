/*
 * Gives typed access to the prompt-engineering records on the backend API: create, fetch by id,
 * update, list all and delete. Each call goes through the shared petition handler, and create and
 * update send the entity in the request body. Each non-empty JSON reply is then unwrapped from its
 * top-level "Data" property, or from "Success" for deletes. The same pattern is repeated with no
 * state kept between calls.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;
using System;
using System.Collections.Generic;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

public class PromptEngineeringApiServices : IPromptEngineeringApiServices
{
    private readonly IApiPetitionHandler _apiPetitionHandler;

    public PromptEngineeringApiServices(IApiPetitionHandler apiPetitionHandler)
    {
        _apiPetitionHandler = apiPetitionHandler;
    }
    public async Task<PromptEngineering> Create(PromptEngineering promptEngineering)
    {
        var strResponse = await _apiPetitionHandler.PostAsync("promptEngineering/create", promptEngineering);

        // An empty or null reply stops here and returns null. Invalid JSON or a missing Data
        // property throws instead of returning null.
        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        // ToString on the Data element gives its raw JSON text, which is then parsed again into
        // the entity with the default case-sensitive options.
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<PromptEngineering>(str);
    }

    public async Task<PromptEngineering> GetById(Guid promptEngineeringId)
    {
        // The anonymous object's member name, promptEngineeringId, is what the handler sees as the
        // parameter name.
        var strResponse = await _apiPetitionHandler.GetAsync("promptEngineering/getById", new { promptEngineeringId });

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<PromptEngineering>(str);
    }

    public async Task<PromptEngineering> Update(PromptEngineering promptEngineering)
    {
        var strResponse = await _apiPetitionHandler.PostAsync("promptEngineering/update", promptEngineering);

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<PromptEngineering>(str);
    }

    public async Task<List<PromptEngineering>> GetAll()
    {
        var strResponse = await _apiPetitionHandler.GetAsync("promptEngineering/getAll");

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        // If Data holds a JSON array, the result is a list with one entry per array element. An
        // empty array gives an empty list, not null.
        return JsonSerializer.Deserialize<List<PromptEngineering>>(str);
    }

    public async Task<bool> Delete(Guid promptEngineeringId)
    {
        // Delete is issued as a GET call carrying the id, just like GetById.
        var strResponse = await _apiPetitionHandler.GetAsync("promptEngineering/delete", new { promptEngineeringId });

        // An empty reply means the delete result is unknown, so false is returned.
        if (string.IsNullOrEmpty(strResponse)) return false;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Success").ToString();

        return JsonSerializer.Deserialize<bool>(str);
    }
}
