/*
 * Contract for tenant access list entries: create, update, delete, and look them up by id, tenant,
 * user e-mail, or both.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface ITenantACLServices
{
    Task<TenantACL> Create(TenantACL tenantAcl);

    Task<TenantACL> Update(TenantACL tenantAcl);

    Task<bool> Delete(Guid tenantAclId);

    /// <summary>
    /// This overload deletes by user e-mail within a tenant instead of by entry id.
    /// </summary>
    Task<bool> Delete(string email, Guid tenantId);

    Task<TenantACL> GetById(Guid tenantAclId);

    Task<List<TenantACL>> GetByTenantId(Guid tenantId);

    Task<List<TenantACL>> GetByUserEmail(string email);

    Task<List<TenantACL>> GetByUserAndTenant(string email, Guid tenantId);
    
    /// <summary>
    /// When no date is passed, limitDate is default(DateTime), which is DateTime.MinValue.
    /// </summary>
    Task<List<TenantACL>> GetUserOnLimitDate(DateTime limitDate = default);
    
    Task<bool> HasActiveTenants(string email);
    
    Task<List<TenantACL>> GetWithoutLastLogin();
    /// <summary>
    /// This overload limits the check to one tenant.
    /// </summary>
    Task<bool> HasActiveTenants(string email, Guid tenant);
}
