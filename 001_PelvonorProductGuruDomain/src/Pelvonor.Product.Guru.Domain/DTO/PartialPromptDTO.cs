/*
 * Named prompt fragment with an id and the Mandtory and Dynamic flags.
 */
namespace Pelvonor.Product.Guru.Domain.DTO
{
    public class PartialPromptDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Prompt { get; set; }
        public bool Mandtory { get; set; }
        public bool Dynamic { get; set;}
    }
}
