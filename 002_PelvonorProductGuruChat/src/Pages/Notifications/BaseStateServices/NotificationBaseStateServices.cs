/*
 * Base component that gathers services for notification pages: auth state, notifications list
 * state, a GenericStateService of Notification, the notifications API client and table-management
 * state. It renders nothing and keeps no data of its own beyond these injected references.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.StateServices.Notifications;
using Pelvonor.Product.Guru.Chat.ApiServices;

namespace Pelvonor.Product.Guru.Chat.Pages.Notifications.BaseStateServices;

public class NotificationBaseStateServices : ComponentBase
{
    [Inject]
    public AuthStateServices AuthStateServices { get; set; }

    [Inject]
    public NotificationsStateServices NotificationsState { get; set; }

    [Inject]
    public GenericStateService<Notification> AddNotificationModalStateService { get; set; }

    [Inject]
    public INotificationsApiServices _NotificationsApiServices { get; set; }

    [Inject]
    public NotificationTableManagementState NotificationTableManagementState { get; set; }

    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; }
}
