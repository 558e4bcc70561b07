/*
 * Describes a notification derived from CosmosDbBase that also implements INotificationBase. It
 * holds a subject and a body, a trigger type, a notification type and a day number, scoped by
 * tenant, country and account code, with the creating and the last modifying author.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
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
        /// <summary>
        /// Tells whether Body holds HTML template content instead of plain text.
        /// </summary>
        public bool HasTemplateHtml { get; set; }
        public int Day  { get; set; }
        public NotificationTriggerType TriggerType  { get; set; }
        public NotificationType Type  { get; set; }
        public string Author { get; set; }
        public string LastModifiedAuthor { get; set; }
        /// <summary>
        /// Deleted and Disabled are separate flags, and both start false.
        /// </summary>
        public bool Deleted { get; set; }
        public bool Disabled { get; set; }
    }
}
