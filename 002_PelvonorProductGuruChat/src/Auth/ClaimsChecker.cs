/*
 * Answers permission checks from the role claims in the JWT held in Configurations. GetTokenClaims
 * decodes that token and collects its role values. IsAllowed builds on it to grant access by role.
 */
using System.IdentityModel.Tokens.Jwt;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Auth
{
    public class ClaimsChecker
    {
        private AuthStateServices _authStateServices;
        private GenericStateService<List<TenantACL>> _tenantAclListStateService;

        public ClaimsChecker(GenericStateService<List<TenantACL>> tenantAclListStateService, AuthStateServices authStateServices)
        {
            _tenantAclListStateService = tenantAclListStateService;
            _authStateServices = authStateServices;
        }
        
        /// <summary>
        /// Returns true if the roles include SuperAdmin or any role equals one of claims. With no
        /// arguments, only SuperAdmin passes. Example: roles [Editor] with IsAllowed("Admin",
        /// "Editor") gives true. With no token, the list is empty and the result is false.
        /// </summary>
        public bool IsAllowed(params string[] claims)
        {
            var tokenClaims = GetTokenClaims();

            if (tokenClaims.Contains("SuperAdmin"))
            {
                return true;
            }

            return tokenClaims.Exists(claim => claims.Contains(claim));
        }

        public List<string> GetTokenClaims()
        {
            if (string.IsNullOrEmpty(Configurations.JwtToken)) return new List<string>(); // signed out: no claims

            var handler = new JwtSecurityTokenHandler();
            var JWT = handler.ReadJwtToken(Configurations.JwtToken);
            // Only claims of the role type are kept, so name or other claims never grant access.
            // Repeated roles stay in the list.
            var roles = JWT.Claims.Where(x => x.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role").Select(z => z.Value).ToList();

            return roles;
        }
    }
}
