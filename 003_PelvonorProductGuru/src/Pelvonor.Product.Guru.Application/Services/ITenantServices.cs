/*
 * Contract for creating, updating, deleting, fetching and listing tenants.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface ITenantServices
{
    Task<Tenant> Create(Tenant tenant);

    Task<Tenant> Update(Tenant tenant);

    Task<bool> Delete(Guid tenantId);

    Task<Tenant> GetById(Guid tenantId);

    Task<List<Tenant>> GetAll();
}
