/*
 * Contract to store, change, fetch and delete feedback left on chat messages.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IChatMsgFeedbackServices
{
    Task<ChatMsgFeedback> Create(ChatMsgFeedback feedbackMessage);

    Task<ChatMsgFeedback> Update(ChatMsgFeedback message);

    Task<ChatMsgFeedback> GetById(Guid savedMessageId);

    Task<bool> Delete(Guid savedMessageId);

    /// <summary>
    /// Get narrows the results by tenant and user e-mail, while GetAll takes no filter.
    /// </summary>
    Task<List<ChatMsgFeedback>> Get(Guid tenantId, string userEmail);

    Task<List<ChatMsgFeedback>> GetAll();
}
