/*
 * Creates, updates, soft-deletes and reads tenants in Cosmos DB. Create first cleans Name and
 * AccountCode, then derives a deterministic id from country and account code. A repeated create
 * therefore returns the stored tenant instead of adding a second one. The partition key always
 * equals the id string, and GetById depends on that.
 */
using Microsoft.Azure.Cosmos;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application
{
    public class TenantServices : ITenantServices
    {
        private readonly ICosmosDbService<Tenant> _tenantRepository;

        public TenantServices(ICosmosDbService<Tenant> tenantRepository)
        {
            _tenantRepository = tenantRepository;
        }

        public async Task<Tenant> Create(Tenant tenant)
        {
            CleanSpecialCharacter(tenant);

            // The id is built from the cleaned account code. For example, country "MX" and code
            // "ab-1" give "mx-" followed by the cleaned, uppercased code, so casing never yields a
            // different tenant.
            tenant.Id = (tenant.Country.ToLower() + "-" + tenant.AccountCode.ToUpper()).ToGuid();
            tenant.PartitionKey = tenant.Id.ToString();
            tenant.CreatedAt = tenant.ChangedAt = DateTime.UtcNow;

            var tenantResponse = await _tenantRepository.GetItemAsync(tenant.Id, tenant.PartitionKey);
            // An existing tenant is returned as stored. The new name and the fresh timestamps are
            // not applied to it.
            if (tenantResponse is not null)
                return tenantResponse;

            var response = await _tenantRepository.CreateItemAsync(tenant);
            return response.Resource;
        }
        
        public async Task<Tenant> Update(Tenant tenant)
        {
            tenant.ChangedAt = DateTime.UtcNow;
            return await _tenantRepository.UpsertItemAsync(tenant);
        }

        /// <summary>
        /// Soft delete. Any exception from the lookup or the upsert becomes false.
        /// </summary>
        public async Task<bool> Delete(Guid tenantId)
        {
            try
            {
                var tenant = await GetById(tenantId);
                tenant.Deleted = true;
                await Update(tenant);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<Tenant> GetById(Guid tenantId)
        {
            return await _tenantRepository.GetItemAsync(tenantId, tenantId.ToString());
        }

        public async Task<List<Tenant>> GetAll()
        {
            // Only tenants not marked deleted are returned.
            return await _tenantRepository.GetItemsAsync(x => x.Deleted == false);
        }

        private static void CleanSpecialCharacter(Tenant tenant)
        {
            tenant.Name = tenant.Name.RemoveNotAllowedChars();
            // The account code is uppercased after cleaning, so the stored code matches the form
            // used for the id.
            tenant.AccountCode = tenant.AccountCode.RemoveNotAllowedChars().ToUpper();
        }
    }
}
