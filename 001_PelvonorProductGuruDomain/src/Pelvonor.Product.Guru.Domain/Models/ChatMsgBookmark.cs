/*
 * Saves one chat message and its prompt under a name, tied to a tenant, a user email and a contact
 * bot, derived from CosmosDbBase.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class ChatMsgBookmark : CosmosDbBase
    {
        public ChatMsgBookmark()
        {
            // Both messages start as new ChatMsg instances, so callers can set their fields
            // without checking for null first.
            Message = new ChatMsg();
            Prompt = new ChatMsg();
        }

        public string Name { get; set; }
        public Guid TenantId { get; set; }
        public string UserEmail { get; set; }
        public Guid ContactBotId { get; set; }
        public string BotName { get; set; }
        public ChatMsg Message { get; set; }
        public ChatMsg Prompt { get; set; }
        public bool Deleted { get; set; }
    }
}
