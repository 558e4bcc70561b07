/*
 * List view of a built document: id, name, author, date, a type string, an int status, and its
 * contact bot and tenant by id and name.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class BuiltDocumentDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public DateTime Date { get; set; }
        public string Type { get; set; }
        public int Status { get; set; }
        public string ContactBotName { get; set; }
        public Guid ContactBotId { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
    }
}
