/*
 * Declares TenantACL calls. Create and update return the record, Delete takes a Guid and returns a
 * bool, Get and GetUserAll return nullable lists, and GetUserClaims returns claim strings for an
 * email.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface ITenantAclApiServices
    {
        Task<TenantACL> Create(TenantACL tenantAcl);

        Task<TenantACL> Update(TenantACL tenantAcl);

        Task<bool> Delete(Guid tenantAclId);

        Task<List<TenantACL>?> Get();

        Task<List<TenantACL>?> GetUserAll();

        Task<List<string>?> GetUserClaims(string email);
    }  
}
