/*
 * Carries a username and password pair; marked serializable.
 */
namespace Pelvonor.Product.Guru.Chat.Models
{
    [Serializable]
    public class AuthModel
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
    }
}
