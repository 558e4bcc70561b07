/*
 * Saved bookmark of a chat exchange, holding a message and its prompt as two ChatMsg values, with
 * a name, tenant, user email and bot.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class ChatMsgBookmarkDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid TenantId { get; set; }
        public string UserEmail { get; set; }
        public Guid ContactBotId { get; set; }
        public string BotName { get; set; }
        public ChatMsg Message { get; set; }
        public ChatMsg Prompt { get; set; }
    }
}
