/*
 * Minimal tenant view with id, country, account code and name.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class TenantDTO
    {
        public Guid Id { get; set; }
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string Name { get; set; }
    }
}
