/*
 * Declares the HTTP helper that the API services call: a GET with optional query parameters and a
 * POST with a body, both returning the response as a string, with customUrl and source defaulted.
 * UserApiServices treats a null or empty string as failure.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime;
using System.Text.Json;
using System.Threading.Tasks;


using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IApiPetitionHandler
	{
		Task<string> GetAsync(string url, object queryParams = null, bool customUrl = false, string source = "GuruFront");
		Task<string> PostAsync(string url, object body, bool customUrl = false, string source = "GuruFront");
	}
}
