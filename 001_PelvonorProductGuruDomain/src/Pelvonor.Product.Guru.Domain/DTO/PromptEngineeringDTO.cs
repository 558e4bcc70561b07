/*
 * Prompt engineering record for a bot and country, holding master, system and bot prompts, where
 * Type is an int and TenantId may be null.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class PromptEngineeringDTO
    {
        public Guid Id { get; set; }
        public string Country { get; set; }
        public int Type { get; set; }
        public Guid? TenantId { get; set; }
        public Guid BotId { get; set; }
        public string UserName { get; set; }
        public string MasterPrompt { get; set; }
        public string SystemPrompt { get; set; }
        public string BotPrompt { get; set; }
    }
}
