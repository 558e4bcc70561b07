/*
 * Contract for bots: create, update, fetch, list by user, and delete.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IBotServices
{
    Task<ContactBot> Create(ContactBot bot);

    Task<ContactBot> Update(ContactBot bot);

    Task<ContactBot> GetById(Guid botId);

    /// <summary>
    /// Fetches a bot for embedded anonymous use. AllowAnonymousConection below checks the same
    /// setting by id.
    /// </summary>
    Task<ContactBot> GetEmbeddedAnonymousById(Guid botId);

    Task<List<ContactBot>> GetByUser(Guid tenantId, string email);

    Task<bool> Delete(Guid botId);
    Task<List<ContactBot>> GetAlls();
    Task<bool> AllowAnonymousConection(Guid botId);
}
