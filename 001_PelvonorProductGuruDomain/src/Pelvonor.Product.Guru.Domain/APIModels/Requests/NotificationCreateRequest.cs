/*
 * Creates a notification from its record plus a separate content string.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class NotificationCreateRequest
    {
        public Notification Notification { get; set; }
        public string Content { get; set; }
    }
}
