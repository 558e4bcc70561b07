/*
 * Updates a user within a tenant, and RemovedClaims can list claims to take away.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class UpdateUserRequest
    {
        public User User { get; set; }
        public Guid TenantId { get; set; }

        public List<string>? RemovedClaims { get; set; }
    }
}
