/*
 * Stores per-tenant user access entries in Cosmos DB and never removes them physically. Delete
 * only sets Deleted, and most reads filter it out. Create derives the id from country, account
 * code, tenant and email. It reuses an entry that already matches by email and tenant, and revives
 * it if it was soft-deleted. Update stamps ChangedAt and upserts, and both Delete overloads and
 * the revive path in Create go through it.
 */
using Microsoft.Azure.Cosmos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application
{
    public class TenantACLServices : ITenantACLServices
    {
        private readonly ICosmosDbService<TenantACL> _tenantAclRepository;

        public TenantACLServices(ICosmosDbService<TenantACL> tenantAclRepository)
        {
            _tenantAclRepository = tenantAclRepository;
        }

        public async Task<TenantACL> Create(TenantACL tenantAcl)
        {
            tenantAcl.Id = $"{tenantAcl.Country.ToLower()}-{tenantAcl.AccountCode.ToLower()}-{tenantAcl.TenantId}-{tenantAcl.Email.ToUpper()}".ToGuid();

            // The duplicate check matches only email, ignoring case, plus tenant, not the full id.
            // An entry with a different country or account code still counts as a duplicate.
            var acl = await _tenantAclRepository.FirstOrDefaultAsync(x => (string.Equals(x.Email, tenantAcl.Email, StringComparison.OrdinalIgnoreCase) && x.TenantId == tenantAcl.TenantId));
            if (acl != null)
            {
                // A live duplicate is returned unchanged. A soft-deleted one takes the new limit
                // date, claims and name and is upserted as active.
                if (acl.Deleted)
                {
                    acl.LimitDate = tenantAcl.LimitDate;
                    acl.Claims = tenantAcl.Claims;
                    acl.Name = tenantAcl.Name;
                    acl.Deleted = false;
                    acl = await Update(acl);
                }
                return acl;
            }

            // The partition key equals the id, which GetById relies on when it reads with
            // tenantAclId.ToString().
            tenantAcl.PartitionKey = tenantAcl.Id.ToString();
            tenantAcl.CreatedAt = tenantAcl.ChangedAt = DateTime.UtcNow;
            var response = await _tenantAclRepository.CreateItemAsync(tenantAcl);
            
            return response.Resource;
        }

        public async Task<TenantACL> Update(TenantACL tenantAcl)
        {
            tenantAcl.ChangedAt = DateTime.UtcNow;
            return await _tenantAclRepository.UpsertItemAsync(tenantAcl);
        }

        /// <summary>
        /// Soft delete. Any exception from the lookup or the upsert becomes false rather than
        /// propagating.
        /// </summary>
        public async Task<bool> Delete(Guid tenantAclId)
        {
            try
            {
                var tenantAcl = await GetById(tenantAclId);
                tenantAcl.Deleted = true;
                await Update(tenantAcl);
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Marks every match for this email and tenant as deleted, one upsert each. It returns true
        /// even when nothing matched.
        /// </summary>
        public async Task<bool> Delete(string email, Guid tenantId)
        {
            try
            {
                var items = await _tenantAclRepository.GetItemsAsync(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase) && x.TenantId == tenantId);
                foreach (var item in items)
                {
                    item.Deleted = true;
                    await Update(item);
                }
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
        public async Task<TenantACL> GetById(Guid tenantAclId)
        {
            return await _tenantAclRepository.GetItemAsync(tenantAclId, tenantAclId.ToString());
        }

        public async Task<List<TenantACL>> GetByTenantId(Guid tenantId)
        {
            return await _tenantAclRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId);
        }

        public async Task<List<TenantACL>> GetByUserEmail(string email)
        {
            // The email match here is exact and case-sensitive, unlike the lookups in Create and
            // Delete.
            return await _tenantAclRepository.GetItemsAsync(x => x.Deleted == false && x.Email == email);
        }

        public async Task<List<TenantACL>> GetByUserAndTenant(string email, Guid tenantId)
        {
            return await _tenantAclRepository.GetItemsAsync(x => x.TenantId == tenantId && x.Email == email && x.Deleted == false);
        }

        /// <summary>
        /// A default DateTime argument means "today in UTC". Only the date parts are compared, so a
        /// limit of the 5th at 23:00 matches a limitDate argument of the 5th at 08:00.
        /// </summary>
        public async Task<List<TenantACL>> GetUserOnLimitDate(DateTime limitDate = new())
        {
            if (limitDate == new DateTime())
                limitDate = DateTime.UtcNow;

            return await _tenantAclRepository.GetItemsAsync(x => x.Deleted == false && x.LimitDate != null && x.LimitDate != new DateTime() && x.LimitDate.Value.Date <= limitDate.Date);
        }

        public async Task<List<TenantACL>> GetWithoutLastLogin()
        {
            // All active entries are loaded and then split in memory: entries whose LastLogin is
            // null, plus entries whose stored LastLogin equals the default DateTime. The two
            // conditions exclude each other, so no entry is added twice.
            var all = await _tenantAclRepository.GetItemsAsync(x => x.Deleted == false);
            var toReturn = all.Where(x => x.LastLogin == null).ToList();
            toReturn.AddRange(all.Where(x => x.HasProperty("LastLogin") && x.LastLogin == new DateTime()).ToList());

            return toReturn;
        }

        public async Task<bool> HasActiveTenants(string email)
        {
            // Counts on the server instead of loading items. Any non-zero count means at least one
            // active entry exists.
            return await _tenantAclRepository.CountItemsAsync(x => x.Email == email && x.Deleted == false) > 0;
        }
        public async Task<bool> HasActiveTenants(string email, Guid tenant)
        {
            return await _tenantAclRepository.CountItemsAsync(x => x.Email == email && x.Deleted == false && x.TenantId == tenant) > 0;
        }
    }
}
