/*
 * Flat view of a bot. It holds ids and names for the bot, its group and its tenant, descriptive
 * text, behaviour flags, an int accuracy level, embedding settings, a prompt to append, plugins,
 * an optional model name, three int document limits and greeting settings.
 */
using Pelvonor.Product.Guru.Domain.Plugins;

namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class BotDTO
    {
        public Guid Id { get; set; }
        public Guid GroupId { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public string Knowledges { get; set; }
        public string Owner { get; set; }
        public bool KnowledgeBaseResponse { get; set; }
        public bool SummarizeBySource { get; set; }
        public bool ResponseSource { get; set; }
        public bool BlockPrivateData { get; set; }
        public bool AllowAnonymous { get; set; }
        public int AccuracyLevel { get; set; }
        public bool Favorite {  get; set; }
        public bool Embeded { get; set; }
        public string EmbededUrl { get; set; }
        public string AppendPrompt { get; set; }
        /// <summary>
        /// Maps each plugin's Guid to a string.
        /// </summary>
        public Dictionary<Guid, string> Plugins { get; set; }
        public string? ModelName { get; set; }
        public int MaxSizeDocument { get; set; }
        public int MaxDocumentCount { get; set; }
        public int TotalSizeLimitDocuments { get; set; }
        /// <summary>
        /// GreetingMessage is a separate field, so a message can be kept while GreetingEnabled is
        /// false.
        /// </summary>
        public bool GreetingEnabled { get; set; }
        public string GreetingMessage { get; set; }
    }
}
