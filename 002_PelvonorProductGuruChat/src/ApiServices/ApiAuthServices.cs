/*
 * Gets and caches the JWT that the Chat sends to the API. GetToken returns the token already held
 * in Configurations, or else exchanges Configurations.Pid for a new one. GetAnonymousToken gets a
 * token for a bot instead. Both pass the result through SetToken, which stores the token and its
 * "JWT ID" claim back in Configurations. GetOTP and Logout send authenticated GETs through
 * SendAsync, which calls GetToken first, so either of them can trigger a token request; a
 * non-success status gives null or false.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Pelvonor.Product.Guru.Chat.Global;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class ApiAuthServices : IApiAuthServices
    {
        private readonly HttpClient _httpClient;
        private readonly IConfiguration _configuration;

        public ApiAuthServices(HttpClient httpClient, IConfiguration configuration)
        {
            _httpClient = httpClient;
            _configuration = configuration;
        }

        public async Task<string> GetToken()
        {
            // A cached token is returned without checking its expiry, so no new token is requested
            // while one is held.
            if (!string.IsNullOrEmpty(Configurations.JwtToken))
                return Configurations.JwtToken;

            // The pid is escaped so characters such as & or + stay inside the query value; a null
            // pid is sent as an empty value.
            var response = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}/api/auth/token?pid={Uri.EscapeDataString(Configurations.Pid ?? string.Empty)}");

            if (!response.IsSuccessStatusCode) return null;
            using JsonDocument doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());

            // The response must carry a "Token" property, or GetProperty throws.
            return SetToken(doc.RootElement.GetProperty("Token").GetString());
        }

        public async Task<string> GetOTP()
        {
            var response = await SendAsync("auth/otp");

            if (string.IsNullOrEmpty(response)) return null;
            using JsonDocument doc = JsonDocument.Parse(response);

            return doc.RootElement.GetProperty("Data").GetString();
        }

        public async Task<bool> Logout()
        {
            var response = await SendAsync("auth/logout");

            if (string.IsNullOrEmpty(response)) return false;
            using JsonDocument doc = JsonDocument.Parse(response);

            // The API answers with a "Success" flag; a missing one throws rather than returning
            // false.
            return JsonSerializer.Deserialize<bool>(doc.RootElement.GetProperty("Success"));
        }

        public async Task<string> GetAnonymousToken(Guid botId)
        {
            var response = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}/api/auth/anonymousToken?botId={botId}");

            if (!response.IsSuccessStatusCode) return null;
            using JsonDocument doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());

            return SetToken(doc.RootElement.GetProperty("Token").GetString());
        }

        private async Task<string> SendAsync(string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, $"{_configuration["ApiUrl"]}/api/{url}");
            // GetToken runs before the request is sent, so the first authenticated call can
            // trigger the pid exchange.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetToken());

            using var response = await _httpClient.SendAsync(request);

            if (!response.IsSuccessStatusCode) return null;

            return await response.Content.ReadAsStringAsync();
        }

        private static string SetToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;

            // ReadJwtToken only parses the token and does not check its signature; a malformed
            // token throws here before anything is stored.
            var tokenId = new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.FirstOrDefault(x => x.Type == "JWT ID")?.Value;

            Configurations.JwtToken = token;
            // When the claim is missing or is not a GUID, TokenId becomes Guid.Empty while the
            // token is still kept.
            Configurations.TokenId = Guid.TryParse(tokenId, out var id) ? id : Guid.Empty;

            return token;
        }
    }
}
