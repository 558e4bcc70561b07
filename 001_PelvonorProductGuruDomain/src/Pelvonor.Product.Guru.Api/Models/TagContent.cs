/*
 * Holds one key and value pair, and either one may be null.
 */
namespace Pelvonor.Product.Guru.Api.Models
{
    public class TagContent
    {
        public string? Key { get; set; }
        public string? Value { get; set; }
    }
}
