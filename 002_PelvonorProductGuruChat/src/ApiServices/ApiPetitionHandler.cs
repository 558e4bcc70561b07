/*
 * Sends GET and POST requests to the API on behalf of the Chat's service classes. Each request
 * gets a bearer token from IApiAuthServices and a "Source" header. The response body comes back as
 * a string, or as null when the status is not successful or an exception is thrown. Relative URLs
 * are placed under the ApiUrl setting's /api/ path, while customUrl sends the URL unchanged.
 */
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class ApiPetitionHandler : IApiPetitionHandler
    {
        private readonly HttpClient _httpClient;
        private readonly IApiAuthServices _apiAuthServices;
        private readonly IConfiguration _configuration;

        public ApiPetitionHandler(HttpClient httpClient, IApiAuthServices apiAuthServices, IConfiguration configuration)
        {
            _httpClient = httpClient;
            _apiAuthServices = apiAuthServices;
            _configuration = configuration;
        }

        public async Task<string> GetAsync(string url, object queryParams = null, bool customUrl = false, string source = "GuruFront")
        {
            var requestUrl = BuildUrl(url, customUrl);

            if (queryParams != null)
            {
                // Each public property of queryParams becomes a query parameter under its own
                // name, formatted with the invariant culture, so new { botId } adds botId=<guid>.
                var query = queryParams.GetType().GetProperties()
                    .Select(x => new KeyValuePair<string, string>(x.Name, Convert.ToString(x.GetValue(queryParams), CultureInfo.InvariantCulture)))
                    .Where(x => x.Value != null);
                // QueryHelpers encodes names and values and joins them with ? or &, depending on
                // whether the URL already has a query.
                requestUrl = QueryHelpers.AddQueryString(requestUrl, query);
            }

            return await SendAsync(new HttpRequestMessage(HttpMethod.Get, requestUrl), source);
        }

        public async Task<string> PostAsync(string url, object body, bool customUrl = false, string source = "GuruFront")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, BuildUrl(url, customUrl))
            {
                Content = JsonContent.Create(body)
            };

            return await SendAsync(request, source);
        }

        private string BuildUrl(string url, bool customUrl)
        {
            // With customUrl false, "bot/create" becomes "{ApiUrl}/api/bot/create".
            return customUrl ? url : $"{_configuration["ApiUrl"]}/api/{url}";
        }

        private async Task<string> SendAsync(HttpRequestMessage request, string source)
        {
            try
            {
                // A token is asked for on each request; only the first call in a circuit reaches
                // the network while ApiAuthServices holds it.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());
                request.Headers.Add("Source", source);

                using var response = await _httpClient.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                    return null;

                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so callers see the same null as for a
                // failed status.
                Console.WriteLine(ex.Message + "  " + ex.StackTrace);
                return null;
            }
            finally
            {
                // The request, with its content, is disposed here because callers hand it over and
                // never touch it again.
                request.Dispose();
            }
        }
    }
}
