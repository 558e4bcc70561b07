/*
 * Manages bookmarked chat messages in Cosmos DB, one record per tenant, user email, message and
 * bot. Create derives a record id from those values and either inserts a new bookmark or revives
 * and renames the stored one. Update stamps ChangedAt and upserts, while Delete and Get work
 * through the Deleted flag instead of removing items.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application
{
    /// <summary>
    /// Represents the ChatMessage database services layer using CosmosDB  
    /// </summary>
    public class ChatMsgServices : IChatMsgServices
    {
        private readonly ICosmosDbService<ChatMsgBookmark> _savedMessageRepository;

        public ChatMsgServices(ICosmosDbService<ChatMsgBookmark> savedMessageRepository)
        {
            _savedMessageRepository = savedMessageRepository;
        }

        /// <summary>
        /// Creates a new ChatMessage
        /// </summary>
        /// <param name="message">The ChatMessage</param>
        /// <returns></returns>
        public async Task<ChatMsgBookmark> Create(ChatMsgBookmark message)
        {
            // ToGuid runs over the four values concatenated without separators, so bookmarking the
            // same message twice for the same user and bot yields the same id.
            message.Id = $"{message.TenantId}{message.UserEmail}{message.Message.Id}{message.ContactBotId}".ToGuid();
            var msgExists = await GetById(message.Id);
            // When the bookmark already exists, the stored record is kept and only its Name is
            // taken from the request; a soft-deleted one is also undeleted, so bookmarking it
            // again restores it.
            if (msgExists != null)
            {
                if (msgExists.Deleted == true)
                {
                    msgExists.Deleted = false;
                    msgExists.Name = message.Name;
                    return await Update(msgExists);
                }
                else
                {
                    msgExists.Name = message.Name;
                    return await Update(msgExists);
                }
            }

            message.CreatedAt = DateTime.UtcNow;
            message.ChangedAt = DateTime.UtcNow;
            // The partition key equals the id string, matching the pair GetById passes to the
            // repository.
            message.PartitionKey = message.Id.ToString();
            return (await _savedMessageRepository.CreateItemAsync(message)).Resource;
        }


        /// <summary>
        /// Updates a ChatMessage
        /// </summary>
        /// <param name="message">The ChatMessage</param>
        /// <returns>The updated ChatMessage</returns>
        public async Task<ChatMsgBookmark> Update(ChatMsgBookmark message)
        {
            message.ChangedAt = DateTime.UtcNow;
            return await _savedMessageRepository.UpsertItemAsync(message);
        }

        /// <summary>
        /// Returns a ChatMessage based on its identifier
        /// </summary>
        /// <param name="savedMessageId">the ChatMessage identifier</param>
        /// <returns>A ChatMessage data model</returns>
        public async Task<ChatMsgBookmark> GetById(Guid savedMessageId)
        {
            return await _savedMessageRepository.GetItemAsync(savedMessageId, savedMessageId.ToString());
        }

        public async Task<bool> Delete(Guid savedMessageId)
        {
            try
            {
                // If the lookup yields no item, setting Deleted throws, and like any other
                // exception here that ends in a false result.
                var message = await GetById(savedMessageId);
                message.Deleted = true;
                await Update(message);
                return true;
            }
            catch
            {
                return false;
            }

        }

        public async Task<List<ChatMsgBookmark>> Get(Guid tenantId, string userEmail)
        {
            // Returns only the non-deleted bookmarks of one user within one tenant.
            return await _savedMessageRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId && x.UserEmail == userEmail);
        }
    }
}
