/*
 * Manages tenant access-control entries through the backend API: create, update, delete and
 * several list queries, including the claim strings for one email address. Each method calls the
 * shared petition handler, then unwraps one top-level property of the JSON reply. Most methods
 * read "Data", Update reads "Bot", and Delete reads "Success". An empty reply gives null, or false
 * for Delete, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

public class TenantAclApiServices : ITenantAclApiServices
{
    private IApiPetitionHandler _apiPetitionHandler;

    public TenantAclApiServices(IApiPetitionHandler apiPetitionHandler)
    {
        _apiPetitionHandler = apiPetitionHandler;
    }

    public async Task<TenantACL> Create(TenantACL tenantAcl)
    {
        // The entry is posted as the request body, and the created entry is read back from Data.
        var strResponse = await _apiPetitionHandler.PostAsync("tenantacl/create", tenantAcl);

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<TenantACL>(str);
    }

    public async Task<TenantACL> Update(TenantACL tenantAcl)
    {
        var strResponse = await _apiPetitionHandler.PostAsync("tenantacl/update", tenantAcl);

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        // Unlike Create, Update takes the returned entry from the top-level "Bot" property. A
        // reply that carries only Data makes GetProperty throw.
        var str = doc.RootElement.GetProperty("Bot").ToString();

        return JsonSerializer.Deserialize<TenantACL>(str);
    }

    public async Task<bool> Delete(Guid tenantAclId)
    {
        // The id is sent in an anonymous object named tenantAclId through a GET call.
        var strResponse = await _apiPetitionHandler.GetAsync("tenantacl/delete", new { tenantAclId });

        // Without a reply body, the delete is reported as not done.
        if (string.IsNullOrEmpty(strResponse)) return false;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Success").ToString();

        return JsonSerializer.Deserialize<bool>(str);
    }

    public async Task<List<TenantACL>> Get()
    {
        // Takes no arguments, so which entries come back is decided by the backend alone.
        // GetUserAll below follows the same shape against its own endpoint.
        var strResponse = await _apiPetitionHandler.GetAsync("tenantacl/Get");

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<List<TenantACL>>(str);
    }

    public async Task<List<TenantACL>> GetUserAll()
    {
        var strResponse = await _apiPetitionHandler.GetAsync("tenantacl/GetUserAll");

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<List<TenantACL>>(str);
    }

    /// <summary>
    /// The email is sent under the member name email. The result is nullable because an empty reply
    /// returns null rather than an empty list.
    /// </summary>
    public async Task<List<string>?> GetUserClaims(string email)
    {
        var strResponse = await _apiPetitionHandler.GetAsync("tenantacl/GetClaims", new { email });

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        // Data must be a JSON array of strings. Any other element kind makes deserialization
        // throw.
        return JsonSerializer.Deserialize<List<string>>(str);
    }

    public async Task<List<TenantACL>> GetbyTenantId(Guid tenantId)
    {
        // The tenant id is passed under the member name tenantId to filter the entries on the
        // backend.
        var strResponse = await _apiPetitionHandler.GetAsync("tenantacl/getbyTenantId",
            new { tenantId });

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<List<TenantACL>>(str);
    }
}
