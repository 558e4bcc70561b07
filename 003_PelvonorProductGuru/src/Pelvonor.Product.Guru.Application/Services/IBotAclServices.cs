/*
 * Contract for a bot's access list entries.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IBotAclServices
{
    Task<BotACL> Create(BotACL botAcl);

    Task<BotACL> Update(BotACL botAcl);

    Task<bool> Delete(Guid botAclId);

    /// <summary>
    /// This overload removes entries by user e-mail within a tenant instead of by entry id.
    /// </summary>
    Task<bool> Delete(string userEmail, Guid tenantId);

    Task<BotACL> GetById(Guid botAclId);

    Task<List<BotACL>> GetByBotId(Guid botId);
}
