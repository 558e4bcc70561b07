/*
 * Contract that returns a user's contacts as ContactGroup lists, chosen by tenant and user id.
 */
using Pelvonor.Product.Guru.Domain;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Pelvonor.Product.Guru.Application
{
    public interface IContactServices
    {
        Task<List<ContactGroup>> GetContactListGroup(Guid tenantId, Guid userId);
    }
}
