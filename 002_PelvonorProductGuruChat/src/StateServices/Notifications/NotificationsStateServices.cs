using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.Notifications;

public class NotificationsStateServices : StateServiceBase
{
    private List<Notification> _notificacions;
    public NotificationsStateServices()
    {
        _notificacions = new List<Notification>();
    }

    public List<Notification>? Notificacions
    {
        get => _notificacions;
        set { _notificacions = value!; NotifyChanged(); }
    }
}
