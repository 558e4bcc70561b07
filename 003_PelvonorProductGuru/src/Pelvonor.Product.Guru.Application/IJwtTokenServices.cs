/*
 * Contract for recorded token sessions: create, close, expire and list them.
 */
using Microsoft.IdentityModel.Tokens;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IJwtTokenServices
{
    Task<TokenInformation> Create(TokenInformation tokenInformation);

    Task<TokenInformation> CloseSession(Guid tokenId);

    Task ExpiredByUserAndTenant(string email, Guid tenatId);

    /// <summary>
    /// The parameters match the token library's lifetime validator delegate, but the result comes
    /// back as a Task.
    /// </summary>
    Task<bool> ValidateTokenLifetime(DateTime? notBefore, DateTime? expires, SecurityToken securityToken,
        TokenValidationParameters validationParameters);

    Task AutoCloseExpiredSession();
    Task<List<TokenInformation>> GetByEmail(string email);
}
