/*
 * Holds an outgoing e-mail's sender, recipient, subject, and body, plus a tracking id and the
 * country, account, app, and module it belongs to; AppData declares no members.
 */
namespace Pelvonor.Product.Guru.Domain.Request
{
    /// <summary>A message for the HTTP e-mail service.</summary>
    public class EmailMessageRequest
    {
        public Guid TrackingId { get; set; }
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string AppName { get; set; }
        public string ModuleName { get; set; }
        public List<AppData> AppDataList { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class AppData
    {
    }
}
