/*
 * Holds the notification list and raises NotifyChanged each time the list is replaced.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.Notifications;

public class NotificationsStateServices : StateServiceBase
{
    private List<Notification> _notifications;
    public NotificationsStateServices()
    {
        _notifications = new List<Notification>();
    }

    public List<Notification>? Notifications
    {
        get => _notifications;
        // A null value is stored as given, despite the null-forgiving operator.
        set { _notifications = value!; NotifyChanged(); }
    }
}
