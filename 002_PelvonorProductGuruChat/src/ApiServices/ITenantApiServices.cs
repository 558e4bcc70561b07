/*
 * Declares create and update for Tenant records, each returning the record, and a delete by Guid
 * that returns a success flag.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public interface ITenantApiServices
    {
        Task<Tenant> Create(Tenant tenant);

        Task<Tenant> Update(Tenant tenant);

        Task<bool> Delete(Guid tenantId);
    }
}
