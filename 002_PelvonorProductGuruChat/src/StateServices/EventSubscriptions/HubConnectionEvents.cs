/*
 * Gives static access to two hub-handler flags; each get and set passes straight to
 * CircuitState.Current, so the class itself holds no state.
 */
using Pelvonor.Product.Guru.Chat.Global;

namespace Pelvonor.Product.Guru.Chat.StateServices.EventSubscriptions
{
    public static class HubConnectionEvents
    {
        public static bool ChatEventsListen { get => CircuitState.Current.ChatEventsListen; set => CircuitState.Current.ChatEventsListen = value; }
        public static bool CloseSessionEventsListen { get => CircuitState.Current.CloseSessionEventsListen; set => CircuitState.Current.CloseSessionEventsListen = value; }
    }
}
