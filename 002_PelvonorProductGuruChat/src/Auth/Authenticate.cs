/*
 * Signs a user in from a pid and signs them out. Login stores the pid, asks the auth API for a
 * token, and only if one comes back loads the user into AuthStateServices. Logout calls the API
 * and then clears the stored JWT.
 */
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Auth
{
    public class Authenticate
    {
        private readonly IApiAuthServices _apiAuthServices;
        private readonly AuthStateServices _authStateServices;
        private readonly IUserApiServices _userApiServices;

        public Authenticate(IApiAuthServices apiAuthServices, AuthStateServices authStateServices, IUserApiServices userApiServices)
        {
            _apiAuthServices = apiAuthServices;
            _authStateServices = authStateServices;
            _userApiServices = userApiServices;
        }

        public async Task Login(string? pid)
        {
            // A null or empty pid returns at once and leaves both configuration and user state
            // unchanged.
            if (string.IsNullOrEmpty(pid)) return;

            // The pid stays stored even if the token request below fails or returns empty.
            Configurations.Pid = pid;

            try
            {
                var token = await _apiAuthServices.GetToken();
                // An empty token leaves the current user as it was; it is not cleared.
                if (!string.IsNullOrEmpty(token))
                {
                    _authStateServices.SetAuthenticatedUser(await _userApiServices.GetUser());
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "  " + ex.StackTrace);
                // A failure in either API call clears the user, which also notifies subscribers.
                _authStateServices.SetAuthenticatedUser(null);
            }
        }

        public async Task<bool> Logout()
        {
            var result = await _apiAuthServices.Logout();
            // The token is cleared whatever the API returns, but not if the call throws.
            Configurations.JwtToken = null;
            return result;
        }
    }
}
