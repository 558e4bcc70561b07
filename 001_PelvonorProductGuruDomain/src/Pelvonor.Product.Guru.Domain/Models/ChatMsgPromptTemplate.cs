/*
 * Saves a named prompt template taken from a chat exchange, tied to a tenant, a bot and a user,
 * derived from CosmosDbBase.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class ChatMsgPromptTemplate : CosmosDbBase
    {
        public string Name { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid ContactBotId { get; set; }
        public string BotName { get; set; }
        public Guid UserId { get; set; }
        public string UserEmail { get; set; }
        /// <summary>
        /// There is no constructor, so Prompt and Message start as null.
        /// </summary>
        public ChatMsg Prompt { get; set; }
        public ChatMsg Message { get; set; }
        /// <summary>
        /// A plain string kept beside the Message object; nothing here keeps the two in step.
        /// </summary>
        public string MessageContent { get; set; }
        public bool Deleted { get; set; }
    }
}
