/*
 * Contract for notification data: tenant scope by country, account code, id and name, text fields
 * for name, description, subject and body, an int Day, and the trigger and notification types.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Pelvonor.Product.Guru.Domain
{
    public interface INotificationBase
    {
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int Day { get; set; }
        public NotificationTriggerType TriggerType { get; set; }
        public NotificationType Type { get; set; }
    }
}
