/*
 * Request naming a user by email and the tenant id to switch to.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class ChangeTenantRequest
    {
        public string Email { get; set; }
        public Guid TenantId { get; set; }
    }
}
