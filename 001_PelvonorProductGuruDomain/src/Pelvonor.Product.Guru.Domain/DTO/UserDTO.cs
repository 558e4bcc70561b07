/*
 * User view with the current tenant's id, name, country and account code, plus profile fields and
 * three timestamps, where LastLogin and LimitDate are nullable and may be absent.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class UserDTO
    {
        public Guid Id { get; set; }
        public string CurrentCountry { get; set; }
        public string CurrentAccountCode { get; set; }
        public Guid CurrentTenantId { get; set; }
        public string CurrentTenantName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Author { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastLogin { get; set; }
        public DateTime? LimitDate { get; set; }
    }
}
