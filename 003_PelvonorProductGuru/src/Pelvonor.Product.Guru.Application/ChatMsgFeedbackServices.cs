/*
 * Stores per-message feedback in Cosmos DB, one record per combination of tenant, user email,
 * message and bot. Create derives the record id from those four values and looks it up through
 * GetById. It then either inserts a new item or overwrites the stored one through Update, which
 * stamps ChangedAt and upserts. Removal is soft: Delete sets Deleted and saves, and both list
 * queries skip items with that flag.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application
{
    public class ChatMsgFeedbackServices : IChatMsgFeedbackServices
    {
        private readonly ICosmosDbService<ChatMsgFeedback> _feedbackMessageRepository;
        private readonly ICosmosDbService<PromptData> _promptDataRepository;

        public ChatMsgFeedbackServices(ICosmosDbService<ChatMsgFeedback> feedbackMessageRepository,
            ICosmosDbService<PromptData> promptDataRepository)
        {
            _feedbackMessageRepository = feedbackMessageRepository;
            _promptDataRepository = promptDataRepository;
        }

        public async Task<ChatMsgFeedback> Create(ChatMsgFeedback feedbackMessage)
        {
            // The id comes from ToGuid over the tenant, email, message id and bot id joined with
            // no separator, so feedback sent again for the same message addresses the same record.
            feedbackMessage.Id = $"{feedbackMessage.TenantId}{feedbackMessage.UserEmail}{feedbackMessage.Message.Id}{feedbackMessage.ContactBotId}".ToGuid();
            var msgExists = await GetById(feedbackMessage.Id);
            if (msgExists == null)
            {
                feedbackMessage.CreatedAt = DateTime.UtcNow;
                feedbackMessage.ChangedAt = DateTime.UtcNow;
                // The partition key is the id's string form, which is why GetById can pass the id
                // as both item id and partition key.
                feedbackMessage.PartitionKey = feedbackMessage.Id.ToString();
                return (await _feedbackMessageRepository.CreateItemAsync(feedbackMessage)).Resource;
            }
            // For an existing record the incoming object replaces it wholesale, keeping only the
            // stored CreatedAt and PartitionKey.
            feedbackMessage.CreatedAt = msgExists.CreatedAt;
            feedbackMessage.PartitionKey = msgExists.PartitionKey;
            return await Update(feedbackMessage);
        }

        public async Task<ChatMsgFeedback> Update(ChatMsgFeedback messageFeedback)
        {
            messageFeedback.ChangedAt = DateTime.UtcNow;
            return await _feedbackMessageRepository.UpsertItemAsync(messageFeedback);
        }
        public async Task<bool> Delete(Guid feedbackMessageId)
        {
            try
            {
                // Any exception from the lookup or the save, including setting Deleted on a lookup
                // that returned no item, is caught and reported as false.
                var msgFeedback = await GetById(feedbackMessageId);
                msgFeedback.Deleted = true;
                await Update(msgFeedback);
                return true;
            }
            catch
            {
                return false;
            }

        }

        public async Task<List<ChatMsgFeedback>> Get(Guid tenantId, string userEmail)
        {
            return await _feedbackMessageRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId && x.UserEmail == userEmail);
        }

        public async Task<ChatMsgFeedback> GetById(Guid savedMessageId)
        {
            return await _feedbackMessageRepository.GetItemAsync(savedMessageId, savedMessageId.ToString());
        }

        public async Task<List<ChatMsgFeedback>> GetAll()
        {
            return await _feedbackMessageRepository.GetItemsAsync(x => x.Deleted == false);
        }
    }
}
