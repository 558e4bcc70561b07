/*
 * Keeps prompt templates in Cosmos DB keyed by tenant, user email, message and bot, with Create
 * acting as an insert-or-replace on the id derived from those values. Lookups read by id, by user
 * and bot, or by tenant and user.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application
{
    public class ChatMsgPromptTemplateServices : IChatMsgPromptTemplateServices
    {
        private readonly ICosmosDbService<ChatMsgPromptTemplate> _promptTemplateRepository;

        public ChatMsgPromptTemplateServices(ICosmosDbService<ChatMsgPromptTemplate> promptTemplateRepository)
        {
            _promptTemplateRepository = promptTemplateRepository;
        }

        public async Task<ChatMsgPromptTemplate> Create(ChatMsgPromptTemplate promptTemplate)
        {
            // The id is ToGuid over the four values joined without separators, and its string form
            // also serves as the partition key.
            promptTemplate.Id = $"{promptTemplate.TenantId}{promptTemplate.UserEmail}{promptTemplate.Message.Id}{promptTemplate.ContactBotId}".ToGuid();
            var msgExists = await GetById(promptTemplate.Id);
            if (msgExists == null)
            {
                promptTemplate.CreatedAt = DateTime.UtcNow;
                promptTemplate.ChangedAt = DateTime.UtcNow;
                promptTemplate.PartitionKey = promptTemplate.Id.ToString();
                return (await _promptTemplateRepository.CreateItemAsync(promptTemplate)).Resource;
            }
            // The incoming template replaces the stored one, keeping only its CreatedAt and
            // PartitionKey, and is upserted here directly rather than through a separate update
            // method.
            promptTemplate.CreatedAt = msgExists.CreatedAt;
            promptTemplate.ChangedAt = DateTime.UtcNow;
            promptTemplate.PartitionKey = msgExists.PartitionKey;
            return await _promptTemplateRepository.UpsertItemAsync(promptTemplate);
        }

        public async Task<List<ChatMsgPromptTemplate>> Get(string username, Guid ContactBotId)
        {
            // Unlike the tenant overload, this filter does not check Deleted, so soft-deleted
            // templates are included.
            return await _promptTemplateRepository.GetItemsAsync(x => x.UserEmail == username && x.ContactBotId == ContactBotId);
        }

        public async Task<List<ChatMsgPromptTemplate>> Get(Guid tenantId, string userEmail)
        {
            return await _promptTemplateRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId && x.UserEmail == userEmail);
        }

        public async Task<ChatMsgPromptTemplate> GetById(Guid promptTemplateId)
        {
            return await _promptTemplateRepository.GetItemAsync(promptTemplateId, promptTemplateId.ToString());
        }
    }
}
