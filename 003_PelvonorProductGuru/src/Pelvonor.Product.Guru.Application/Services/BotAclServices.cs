/*
 * Manages access-list entries that link an email to a contact bot in a Cosmos DB container, using
 * soft deletion. An entry's id is computed from the bot id and the email, and the id's string
 * doubles as the partition key. This lets Create look up an existing entry before inserting, and
 * revive a soft-deleted one instead of adding a second one. Update stamps the change time and
 * upserts. Both Delete overloads only set the Deleted flag through Update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Domain;
using LORVELOR.Guru.Framework.Base.Extensions;
using System;
using Microsoft.Azure.Cosmos;

namespace Pelvonor.Product.Guru.Application
{
    public class BotAclServices : IBotAclServices
    {
        private readonly ICosmosDbService<BotACL> _botAclRepository;

        public BotAclServices(ICosmosDbService<BotACL> botAclRepository)
        {
            _botAclRepository = botAclRepository;
        }

        public async Task<BotACL> Create(BotACL botAcl)
        {
            // The id is built from bot id plus email in the same way BotServices.Create builds its
            // ACL ids, so the lookup below finds an entry already made for the same pair.
            botAcl.Id = (botAcl.ContactBotId.ToString() + botAcl.Email).ToGuid();
            var oldbotAcl = await GetById(botAcl.Id);
            if (oldbotAcl != null)
            {
                // A soft-deleted entry is revived and saved instead of inserting a new one; an
                // active entry is returned unchanged and the incoming object is ignored.
                if (oldbotAcl.Deleted)
                {
                    oldbotAcl.Deleted = false;
                    return await Update(oldbotAcl);
                }
                else
                    return oldbotAcl;
            }

            // The partition key equals the id string, matching the point read in GetById.
            botAcl.PartitionKey = botAcl.Id.ToString();
            botAcl.CreatedAt = DateTime.UtcNow;
            botAcl.ChangedAt = DateTime.UtcNow;

            ItemResponse<BotACL> response = await _botAclRepository.CreateItemAsync(botAcl);
            return response.Resource;
        }

        public async Task<BotACL> Update(BotACL botAcl)
        {
            botAcl.ChangedAt = DateTime.UtcNow;
            var resourceResponse = await _botAclRepository.UpsertItemAsync(botAcl);
            return resourceResponse;
        }

        public async Task<bool> Delete(Guid botAclId)
        {
            try
            {
                // When no entry exists, botAcl is null and setting Deleted throws; the catch turns
                // that into false.
                var botAcl = await GetById(botAclId);
                botAcl.Deleted = true;
                await Update(botAcl);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> Delete(string userEmail, Guid tenantId)
        {
            try
            {
                // Every active entry for this email in the tenant is soft-deleted one by one; a
                // failure partway leaves earlier entries deleted and returns false.
                var botAclList = await _botAclRepository.GetItemsAsync(x => !x.Deleted && x.Email == userEmail && x.TenantId == tenantId);
                foreach (var botAcl in botAclList)
                {
                    botAcl.Deleted = true;
                    await Update(botAcl);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<BotACL> GetById(Guid botAclId)
        {
            // Point read that passes the id's string as the partition key, as set in Create.
            return await _botAclRepository.GetItemAsync(botAclId, botAclId.ToString());
        }

        public async Task<List<BotACL>> GetByBotId(Guid botId)
        {
            return await _botAclRepository.GetItemsAsync(x => x.ContactBotId == botId && !x.Deleted);
        }
    }
}
