using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class PromptEngineering : CosmosDbBase
    {
        public string Country { get; set; }
        public int Type { get; set; } //1-Online persona 2PlayGround
        /// <summary>
        /// Nullable, unlike BotId. Whether it is set depends on Type, so readers must handle null.
        /// </summary>
        public Guid? TenantId { get; set; } //Segun el tipo
        public Guid BotId { get; set; } //Autogenerado
        public string BotName { get; set; }
        public string UserName { get; set; }
        public string MasterPrompt { get; set; }
        public string SystemPrompt { get; set; }
        public string BotPrompt { get; set; }
        public bool  Deleted { get; set; }
    }
}
