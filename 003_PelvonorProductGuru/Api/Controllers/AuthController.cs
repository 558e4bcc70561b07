/*
 * Issues and manages the API's JWTs. Token exchanges a login-platform pid: ResolvePid asks the
 * platform for the session's e-mail, a known user with an active tenant is required, and a
 * TokenInformation session is saved. That session's id then goes into the token, along with tenant
 * data and the user's ACL claims as roles. AnonymousToken signs a token for a bot that allows
 * anonymous conversation, and saves no session for it. Logout closes the caller's session, Otp
 * stores a fresh one-time id on it, and Sessions lists the sessions found for the caller's e-mail.
 * WriteToken signs every token with HMAC-SHA256.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>
    /// The class-level [Authorize] means each action needs an authenticated caller unless it opts
    /// out with [AllowAnonymous], as Token and AnonymousToken do.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class AuthController : ControllerBase
    {
        /// <summary>The named HttpClient that reaches the login platform (setting "LoginPlatform:Url").</summary>
        public const string LoginPlatformClient = "LoginPlatform";

        /// <summary>
        /// Only Email is read from the platform's reply; ReadFromJsonAsync matches names
        /// case-insensitively, so "email" fills it too.
        /// </summary>
        private record PlatformSession(string Email);

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfiguration _configuration;
        private readonly IUserServices _userServices;
        private readonly ITenantACLServices _tenantAclServices;
        private readonly IJwtTokenServices _jwtTokenServices;
        private readonly IBotServices _botServices;
        private readonly ICosmosDbService<TokenInformation> _tokenRepository;

        public AuthController(IHttpClientFactory httpClientFactory, IConfiguration configuration, IUserServices userServices,
            ITenantACLServices tenantAclServices, IJwtTokenServices jwtTokenServices, IBotServices botServices,
            ICosmosDbService<TokenInformation> tokenRepository)
        {
            _httpClientFactory = httpClientFactory;
            _configuration = configuration;
            _userServices = userServices;
            _tenantAclServices = tenantAclServices;
            _jwtTokenServices = jwtTokenServices;
            _botServices = botServices;
            _tokenRepository = tokenRepository;
        }

        /// <summary>Exchanges a login-platform pid for a JWT carrying the user's claims in the current tenant.</summary>
        [AllowAnonymous]
        [HttpGet("token")]
        public async Task<IActionResult> Token(string pid)
        {
            var email = await ResolvePid(pid);
            var user = email == null ? null : await _userServices.GetByEmail(email);
            // An unknown pid, an unknown user, or a user with no active tenant all give the same
            // 401, with no detail.
            if (user == null || !await _tenantAclServices.HasActiveTenants(email))
                return Unauthorized();

            // Takes the first ACL entry for the user's current tenant; when there is none, the
            // token is still issued, but without ACL roles.
            var acl = (await _tenantAclServices.GetByUserAndTenant(email, user.CurrentTenantId)).FirstOrDefault();
            // The session lifetime comes from Jwt:ExpiresMinutes, or 480 minutes when unset; a
            // setting of 60 makes ValidTo one hour after ValidFrom.
            var session = new TokenInformation
            {
                Id = Guid.NewGuid(),
                Email = email,
                Tenant = user.CurrentTenantId.ToString(),
                TenantName = user.CurrentTenantName,
                Country = user.CurrentCountry,
                AccountCode = user.CurrentAccountCode,
                AppName = _configuration["AppCode"],
                ValidFrom = DateTime.UtcNow,
                ValidTo = DateTime.UtcNow.AddMinutes(_configuration.GetValue("Jwt:ExpiresMinutes", 480.0))
            };
            // Missing tenant name, country, or account code become "" because a Claim cannot hold
            // a null value.
            var claims = new List<Claim>
            {
                new(ClaimTypes.Email, email),
                new(CallerClaims.TokenId, session.Id.ToString()),
                new(CallerClaims.Tenant, session.Tenant),
                new(CallerClaims.TenantName, session.TenantName ?? ""),
                new(CallerClaims.Country, session.Country ?? ""),
                new(CallerClaims.AccountCode, session.AccountCode ?? "")
            };
            // Each ACL claim becomes a role claim, which is what role checks such as
            // [Authorize(Roles = "Guru Vision")] on Otp compare against.
            claims.AddRange((acl?.Claims ?? new List<string>()).Select(claim => new Claim(ClaimTypes.Role, claim)));
            // The super-admin role is added on top of the ACL roles, even when the user has no ACL
            // entry.
            if (user.IsSuperAdmin)
                claims.Add(new Claim(ClaimTypes.Role, CallerClaims.SuperAdmin));

            // The session is saved before the token is returned, so the TokenId claim names a
            // stored session that Logout and Otp can find.
            await _jwtTokenServices.Create(session);
            if (acl != null)
            {
                // LastLogin is recorded on the ACL entry only when one exists.
                acl.LastLogin = DateTime.UtcNow;
                await _tenantAclServices.Update(acl);
            }

            // The token's not-before and expiry times are the session's ValidFrom and ValidTo, so
            // token and session end together.
            return Ok(new { Token = WriteToken(claims, session.ValidFrom, session.ValidTo) });
        }

        /// <summary>A token for the anonymous conversation with a bot that allows it; it has no session.</summary>
        [AllowAnonymous]
        [HttpGet("anonymousToken")]
        public async Task<IActionResult> AnonymousToken(Guid botId)
        {
            // A bot that does not allow anonymous conversation gets a 401 and no token.
            if (!await _botServices.AllowAnonymousConection(botId))
                return Unauthorized();

            // The TokenId is a fresh GUID with no stored session behind it, and no role claims are
            // given.
            var claims = new List<Claim>
            {
                new(ClaimTypes.Email, "anonymous"),
                new(CallerClaims.TokenId, Guid.NewGuid().ToString()),
                new(CallerClaims.Anonymous, "true")
            };
            var validFrom = DateTime.UtcNow;
            // Uses the same Jwt:ExpiresMinutes lifetime as Token, with the same 480-minute
            // default.
            return Ok(new { Token = WriteToken(claims, validFrom, validFrom.AddMinutes(_configuration.GetValue("Jwt:ExpiresMinutes", 480.0))) });
        }

        [HttpGet("logout")]
        public async Task<IActionResult> Logout()
        {
            await _jwtTokenServices.CloseSession(User.SessionId());
            return Ok(new { Success = true });
        }

        /// <summary>A one-time id kept on the caller's session (TokenInformation.Oti), for Guru Vision.</summary>
        [Authorize(Roles = "Guru Vision")]
        [HttpGet("otp")]
        public async Task<IActionResult> Otp()
        {
            var sessionId = User.SessionId();
            var session = await _tokenRepository.GetItemAsync(sessionId, sessionId.ToString());
            if (session == null)
                return NotFound();

            // The "N" format gives 32 hex digits without hyphens; each call replaces the previous
            // id, and the upsert below stores it on the session.
            session.Oti = Guid.NewGuid().ToString("N");
            await _tokenRepository.UpsertItemAsync(session);
            return Ok(new { Data = session.Oti });
        }

        [HttpGet("sessions")]
        public async Task<IActionResult> Sessions() => Ok(new { Data = await _jwtTokenServices.GetByEmail(User.Email()) });

        /// <summary>The e-mail the login platform knows the pid by (lower case), or null.</summary>
        private async Task<string> ResolvePid(string pid)
        {
            // A blank pid returns null without calling the platform.
            if (string.IsNullOrWhiteSpace(pid))
                return null;

            // The pid is escaped, so a slash or ? in it cannot change the request path.
            var response = await _httpClientFactory.CreateClient(LoginPlatformClient).GetAsync($"api/sessions/{Uri.EscapeDataString(pid)}");
            if (!response.IsSuccessStatusCode)
                return null;

            var session = await response.Content.ReadFromJsonAsync<PlatformSession>();
            return string.IsNullOrWhiteSpace(session?.Email) ? null : session.Email.Trim().ToLower();
        }

        /// <summary>Written with JwtSecurityToken (not CreateToken), so the claim types stay as they are.</summary>
        private string WriteToken(IEnumerable<Claim> claims, DateTime validFrom, DateTime validTo)
        {
            // The signing key is the UTF-8 bytes of the Jwt:Key setting, and the same key is
            // needed to validate the token.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_configuration["Jwt:Key"]));
            // Issuer and audience come from the Jwt settings; validFrom and validTo become the
            // token's not-before and expiry times.
            var token = new JwtSecurityToken(_configuration["Jwt:Issuer"], _configuration["Jwt:Audience"], claims, validFrom, validTo,
                new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
