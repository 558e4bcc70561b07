/*
 * Defines a chat bot record derived from CosmosDbBase, together with the enum that picks the kind
 * of knowledge source it reads from. The record carries tenant and group identity, flags for
 * response behavior and access, embedding, plugin and model choices, document limits, and an
 * optional greeting. CosmosKnowledge is a nested object with container and collection names, set
 * beside the knowledge type.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    /// <summary>
    /// Each member has an explicit number, so reordering the members does not change what a stored
    /// integer means.
    /// </summary>
    public enum KnowledgeBaseType
    {
        AI_Search = 0,
        Custom_API = 1,
        Cosmos = 2,
        Azure_SQL = 3
    }
    public class ContactBot : CosmosDbBase
    {
        public String Country { get; set; }
        public String AccountCode { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public string Knowledges { get; set; }
        public string Owner { get; set; }
        public string Author { get; set; }
        public bool Deleted { get; set; }
        public bool KnowledgeBaseResponse { get; set; }
        public bool SummarizeBySource { get; set; }
        public bool ResponseSource { get; set; }
        public bool BlockPrivateData { get; set; }
        public bool AccessAllTenant { get; set; }
        public bool AccessAllUser { get; set; }
        public bool AllowAnonymous { get; set; }
        /// <summary>
        /// New instances start as AI_Search, the member numbered 0.
        /// </summary>
        public KnowledgeBaseType KnowledgeType { get; set; } = KnowledgeBaseType.AI_Search;
        public CosmosKnowledgeBase CosmosKnowledge { get; set; }
        // This is a range by 3 to be calculated, as:
        // 1 - Creative, 2 - Balance, 3 - Precise
        public int AccuracyLevel { get; set; }
        public bool Favorite { get; set; }

        public bool Embeded { get; set; }
        public string EmbededUrl { get; set; }

        public string? AppendPrompt { get; set; }
        
        /// <summary>
        /// Keyed by Guid, so each plugin can appear only once, and its value may be null. There is
        /// no initializer, so the dictionary is null until it is assigned.
        /// </summary>
        public Dictionary<Guid, string?> Plugins { get; set; }
        public string? ModelName { get; set; }
          
        /// <summary>
        /// These three limits have no initializer, so each one starts at 0 until it is set.
        /// </summary>
        public int MaxSizeDocument { get; set; }
        public int MaxDocumentCount { get; set; }
        public int TotalSizeLimitDocuments { get; set; }

        /// <summary>
        /// Setting false here matches the bool default. GreetingMessage stays null unless it is
        /// set.
        /// </summary>
        public bool GreetingEnabled { get; set; } = false;
        public string? GreetingMessage { get; set; }
    }
}
