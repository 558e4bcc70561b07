using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public enum NotificationTriggerType
    {
        Manual = 0,
        Automatic = 1
    }

    public enum NotificationType
    {
        Email = 0
    }

    public class Notification : CosmosDbBase, INotificationBase
    {
        public String Country { get; set; }
        public String AccountCode { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public String Name  { get; set; }
        public String Description  { get; set; }
        public String Subject  { get; set; }
        public String Body  { get; set; }
        public bool HasTemplateHtml { get; set; }
        public int Day  { get; set; }
        public NotificationTriggerType TriggerType  { get; set; }
        public NotificationType Type  { get; set; }
    }
}
