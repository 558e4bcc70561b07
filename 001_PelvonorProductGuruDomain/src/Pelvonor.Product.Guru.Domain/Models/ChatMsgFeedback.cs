/*
 * Records one user's feedback on a bot reply, derived from CosmosDbBase. It holds the prompt and
 * reply messages, a positive flag and a free-text comment.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class ChatMsgFeedback : CosmosDbBase
    {
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public Guid ContactBotId { get; set; }
        public string BotName { get; set; }
        public Guid UserId { get; set; }
        public string UserEmail { get; set; }
        public bool PositiveComment { get; set; }
        /// <summary>
        /// There is no constructor, unlike ChatMsgBookmark, so Prompt and Message stay null until
        /// they are assigned.
        /// </summary>
        public ChatMsg Prompt { get; set; }
        public ChatMsg Message { get; set; }
        public string Comment { get; set; }
        public bool Deleted { get; set; }
    }
}
