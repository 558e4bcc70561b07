/*
 * Declares the authentication calls: fetching a token or an OTP as strings, logging out with a
 * success flag, and getting an anonymous token for a given bot Guid.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;
using Pelvonor.Product.Guru.Chat.Models;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IApiAuthServices
	{
		Task<string> GetToken();
		Task<string> GetOTP();
		Task<bool> Logout();
		Task<string> GetAnonymousToken(Guid botId);
	}
}
