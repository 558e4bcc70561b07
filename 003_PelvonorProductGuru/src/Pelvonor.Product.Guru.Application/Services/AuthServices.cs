/*
 * Builds the login redirect URL: the PlatformLogin setting has its #APP_CODE placeholder replaced
 * by the AppCode setting, and the escaped state id is appended as a state parameter.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Pelvonor.Product.Guru.Application
{
    public class AuthServices : IAuthServices
    {
        private readonly IConfiguration _configuration;

        public AuthServices(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<string> GetAuthorizeUrl(string stateId)
        {

            return Task.FromResult(_configuration["PlatformLogin"].Replace("#APP_CODE", _configuration["AppCode"]) + "&state=" + Uri.EscapeDataString(stateId));
        }
    }
}
