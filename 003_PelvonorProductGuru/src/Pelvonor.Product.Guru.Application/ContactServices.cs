/*
 * Reads a user's contact groups from Cosmos DB, filtering by tenant, by user and by a partition
 * key equal to the tenant id string, so groups are looked up within their tenant's partition.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application;

public class ContactServices(ICosmosDbService<ContactGroup> cosmosDbService): IContactServices
{
    public Task<List<ContactGroup>> GetContactListGroup(Guid tenantId, Guid userId)
    {
        return cosmosDbService.GetItemsAsync(x => x.PartitionKey == tenantId.ToString() && x.TenantId==tenantId && x.UserId == userId);
    }
}
