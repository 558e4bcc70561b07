/*
 * Contract for saved chat message bookmarks: create, update, fetch or delete by id, and list them
 * by tenant and user e-mail.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IChatMsgServices
{
    Task<ChatMsgBookmark> Create(ChatMsgBookmark message);

    Task<ChatMsgBookmark> Update(ChatMsgBookmark message);

    Task<ChatMsgBookmark> GetById(Guid savedMessageId);

    Task<bool> Delete(Guid savedMessageId);

    Task<List<ChatMsgBookmark>> Get(Guid tenantId, string userEmail);
}
