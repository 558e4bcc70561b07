/*
 * Calls the tenant create, update and delete endpoints directly over the injected HttpClient
 * rather than through the petition handler. Before each request, the method fetches a token from
 * the auth service and sets it as the Bearer value on the client's default headers. That change
 * persists on the shared client for later requests. A non-success status returns null or false,
 * and otherwise the top-level Data or Success property of the JSON body is unwrapped.
 */
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

public class TenantApiServices : ITenantApiServices
{
    private readonly IApiAuthServices _apiAuthServices;
    private readonly IConfiguration _configuration;
    private readonly HttpClient _httpClient;

    public TenantApiServices(HttpClient httpClient, IApiAuthServices apiAuthServices, IConfiguration configuration)
    {
        _httpClient = httpClient;
        _apiAuthServices = apiAuthServices;
        _configuration = configuration;
    }

    public async Task<Tenant> Create(Tenant tenant)
    {
        // The token is fetched again on every call and overwrites the client-wide Authorization
        // header, so it applies to every later request made with this HttpClient instance.
        _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

        // The URL is the ApiUrl configuration value followed by /api/tenant/create, and the tenant
        // is sent as a JSON body.
        var response = await _httpClient.PostAsJsonAsync(_configuration["ApiUrl"] + "/api/tenant/create", tenant);

        // Only the status code is checked. A success reply that is not JSON or has no Data
        // property still throws.
        if (!response.IsSuccessStatusCode) return null;
        using JsonDocument doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<Tenant>(str);
    }

    public async Task<Tenant> Update(Tenant tenant)
    {
        _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

        // Update uses PUT with a JSON body, while Create uses POST.
        var response = await _httpClient.PutAsJsonAsync(_configuration["ApiUrl"] + "/api/tenant/update", tenant);

        if (!response.IsSuccessStatusCode) return null;
        using JsonDocument doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<Tenant>(str);
    }

    public async Task<bool> Delete(System.Guid tenantId)
    {
        _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

        // A DELETE is sent to /api/user/delete with tenantId in the query string. A Guid renders
        // in its hyphenated form, which needs no URL escaping.
        var response = await _httpClient.DeleteAsync($"{_configuration["ApiUrl"]}/api/user/delete?tenantId={tenantId}");

        if (!response.IsSuccessStatusCode) return false;
        var content = await response.Content.ReadAsStringAsync();
        using JsonDocument doc = JsonDocument.Parse(content);
        var str = doc.RootElement.GetProperty("Success").ToString();

        return JsonSerializer.Deserialize<bool>(str);
    }
}
