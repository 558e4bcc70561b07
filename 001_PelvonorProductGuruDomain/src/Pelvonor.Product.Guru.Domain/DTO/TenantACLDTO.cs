/*
 * Access entry linking a user email to a tenant, with the tenant's country, account code and name.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class TenantACLDTO
    {
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string TenantName { get; set; }
        public string UserEmail { get; set; }
    }
}
