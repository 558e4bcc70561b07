/*
 * Access-list entry linking a user email to a contact bot within a tenant, with the bot and tenant
 * names carried next to their ids.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class BotACLDTO
    {
        public Guid Id { get; set; }
        public Guid ContactBotId { get; set; }
        public string ContactBotname { get; set; }
        public string Email { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
    }
}
