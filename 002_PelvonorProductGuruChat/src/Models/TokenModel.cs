/*
 * Carries a single token string; marked serializable.
 */
namespace Pelvonor.Product.Guru.Chat.Models
{
    [Serializable]
    public class TokenModel
    {
        public string? Token { get; set; }
    }
}
