/*
 * Feedback on a chat message: tenant, bot and user by id and name or email, a boolean
 * PositiveComment, the prompt and message as ChatMsg values, and a comment.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class ChatMsgFeedbackDTO
    {
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid ContactBotId { get; set; }
        public string BotName { get; set; }
        public Guid UserId { get; set; }
        public string UserEmail { get; set; }
        public bool PositiveComment { get; set; }
        public ChatMsg Prompt { get; set; }
        public ChatMsg Message { get; set; }
        public string Comment { get; set; }
    }
}
