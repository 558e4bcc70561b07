/*
 * Carries a single string value for a request.
 */
namespace Pelvonor.Product.Guru.Chat.Models
{
    public class RequestModel
    {
        public string? Value { get; set; }
    }
}
