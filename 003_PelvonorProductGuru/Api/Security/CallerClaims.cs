using System.Security.Claims;

namespace Pelvonor.Product.Guru.Api.Security
{
    /// <summary>The claims the API writes into its JWT and reads back: who calls, in which tenant, with which session.</summary>
    public static class CallerClaims
    {
        /// <summary>
        /// The claim type is this exact string, spaces included.
        /// </summary>
        public const string TokenId = "JWT ID";
        public const string Tenant = "Tenant";
        public const string TenantName = "TenantName";
        public const string Country = "Country";
        public const string AccountCode = "AccountCode";
        public const string Anonymous = "Anonymous";
        public const string SuperAdmin = "SuperAdmin";

        public static string Email(this ClaimsPrincipal user) => user.FindFirstValue(ClaimTypes.Email);

        /// <summary>
        /// A missing or unparsable claim gives Guid.Empty.
        /// </summary>
        public static Guid TenantId(this ClaimsPrincipal user) => Guid.TryParse(user.FindFirstValue(Tenant), out var id) ? id : Guid.Empty;

        /// <summary>
        /// A missing or unparsable token id gives Guid.Empty.
        /// </summary>
        public static Guid SessionId(this ClaimsPrincipal user) => Guid.TryParse(user.FindFirstValue(TokenId), out var id) ? id : Guid.Empty;

        /// <summary>
        /// Only the value "true" marks the token as anonymous.
        /// </summary>
        public static bool IsAnonymousToken(this ClaimsPrincipal user) => user.HasClaim(Anonymous, "true");

        /// <summary>The caller's own tenant, or any tenant for a super admin.</summary>
        public static bool MayUseTenant(this ClaimsPrincipal user, Guid tenantId) => user.IsInRole(SuperAdmin) || user.TenantId() == tenantId;

        /// <summary>A signed-in person (not an anonymous conversation token).</summary>
        public static bool IsPerson(this ClaimsPrincipal user) => user.Identity?.IsAuthenticated == true && !user.IsAnonymousToken();
    }
}
