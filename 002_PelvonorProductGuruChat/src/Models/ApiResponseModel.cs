/*
 * Wraps a single string response returned by an API call.
 */
using Pelvonor.Product.Guru.Domain;
namespace Pelvonor.Product.Guru.Chat.Models
{
    public class ApiResponseModel
    {
        public string? Response { get; set; }
    }
}
