using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class PromptData : CosmosDbBase
    {
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid ContactBotId { get; set; }
        public string ContactBotName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// This is the only nullable id here, so it may be null when the prompt has no upload. An
        /// unset Guid elsewhere reads as Guid.Empty instead.
        /// </summary>
        public Guid? FileUploadId { get; set; }
        public string FileUploadName { get; set; }
        public Guid MessageId { get; set; }
        public bool Playground { get; set; }
        public string Prompt { get; set; }
        public string MasterPrompt { get; set; }
        public string LlmResponse { get; set; }
        public string Keywords { get; set; }
        public string Summary { get; set; }
        public Guid InteractionId { get; set; }
        public string ExternalUser { get; set; }
        public string ExternalCountry { get; set; }
        public string ExternalAccountCode { get; set; }
        public string ExternalOrigin { get; set; }
        public string ExternalApplication { get; set; }
        public string ExternalPath { get; set; }
        public string ExternalInteractionId { get; set; }
        // This is for prompts. We neede this to reduce the amount of tokens by
        // measuring the amount of tokens used by the request
        public string Source { get; set; } //Tipos Chat, Bookmark, External, Background
        /// <summary>
        /// The three counts are stored separately and this class does not keep TotalTokenCount
        /// equal to PromptTokenCount plus ResponseTokenCount. For example, 120 + 80 should give
        /// 200, so writers must set all three.
        /// </summary>
        public int PromptTokenCount { get; set; }
        public int ResponseTokenCount { get; set; }
        public int TotalTokenCount { get; set; }
    }
}
