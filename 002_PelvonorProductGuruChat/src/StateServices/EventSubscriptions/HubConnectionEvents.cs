namespace Pelvonor.Product.Guru.Chat.StateServices.EventSubscriptions
{
    public static class HubConnectionEvents
    {
        public static bool ChatEventsListen { get; set; }
        public static bool CloseSessionEventsListen { get; set; }
    }
}
