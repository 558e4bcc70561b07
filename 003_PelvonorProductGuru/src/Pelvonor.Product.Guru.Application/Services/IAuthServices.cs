/*
 * Contract that builds an authorization URL carrying the state id the caller supplies.
 */
namespace Pelvonor.Product.Guru.Application;

public interface IAuthServices
{
    Task<string> GetAuthorizeUrl(string stateId);
}
