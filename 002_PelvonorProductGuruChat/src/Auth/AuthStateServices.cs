/*
 * Holds the signed-in user for the app and raises OnStateChanged whenever SetAuthenticatedUser or
 * Logout replaces it. Subscribers then re-read the user through GetAuthenticatedUser or
 * IsAuthenticated.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Auth
{
    public class AuthStateServices
    {
        private User? _user;


        public void SetAuthenticatedUser(User? user)
        {
            // Passing null also raises the event, which makes this act like Logout.
            _user = user;
            NotifyChanged();
        }

        public User? GetAuthenticatedUser()
        {
            return _user;
        }

        public bool IsAuthenticated()
        {
            return _user != null;
        }

        public void Logout()
        {
            _user = null;
            NotifyChanged();
        }

        public event Action? OnStateChanged;

        public void NotifyChanged() => OnStateChanged?.Invoke();
    }
}
