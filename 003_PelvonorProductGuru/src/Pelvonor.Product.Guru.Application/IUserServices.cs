/*
 * Declares the user operations for the application layer: creating and updating users, per-tenant
 * access (ACL) lookups and claim edits, switching a user's current tenant, cleanup of inactive
 * users, and bulk import from a file that reports success and a ProcessStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.Layouts;

namespace Pelvonor.Product.Guru.Application;

public interface IUserServices
{
    Task<User> Create(User user, Dictionary<string, string> otherData = null);

    Task<User> Update(User user);

    Task<bool> Delete(string userEmail, Guid tenantId);

    Task<User> GetByEmail(string email);

    Task<User> GetById(Guid userId);

    Task<List<User>> GetByTenant(Guid tenantId);

    /// <summary>
    /// Returns the total count of matching ACL records together with the requested page of them.
    /// </summary>
    Task<Tuple<int, List<TenantACL>>> GetPaginated(TablePaginationState state);

    Task<User> EditClaims(Guid tenantId, User user, List<string> removedClaims = null);

    Task<User> ChangeTenant(string email, Guid tenantId);

    Task DeleteInactiveUsers(DateTime limitDate = default);

    Task DeleteUsersBasedOnACL(string email);

    Task DeleteUsersBasedToken();

    Task<Tuple<bool, ProcessStatus>> ImportFromFile(
        LayoutProcess layout,
        Stream document,
        bool sendWelcomeEmail = false
    );
}
