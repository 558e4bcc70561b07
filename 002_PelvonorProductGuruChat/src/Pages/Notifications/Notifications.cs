/*
 * Renders the notifications page as a borderless paper panel holding the management top bar and
 * the notifications table, with an add-notification modal placed outside the panel. On
 * initialization it subscribes to the inherited AddNotificationModalStateService. Each
 * OnStateChanged raised there resets the modal's NewNotification to a new Domain.Notification and
 * opens the modal, and Dispose removes that same handler.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Notifications.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.Notifications.Components;
using Pelvonor.Product.Guru.Chat.Pages.Notifications.Modals;
using Pelvonor.Product.Guru.Chat.Shared.Authenticated;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Notifications
{

    [Route("/Notifications")]
    [Layout(typeof(LeftMenuLayout))]
    public class Notifications: NotificationBaseStateServices, IDisposable
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudPaper>(0);
            __builder.AddComponentParameter(1, "Class", "background-gadient");
            __builder.AddComponentParameter(2, "Elevation", 0);
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<NotificationsManagementTopBar>(4);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(5, "\r\n    ");
                __builder2.OpenComponent<NotificationsTable>(6);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n");
            __builder.OpenComponent<ModalAddNotification>(8);
            // The reference is assigned when this component renders, so OpenAddNotificationModal
            // can reach the modal only after the first render.
            __builder.AddComponentReferenceCapture(9, __value => AddNotificationModalRef = (ModalAddNotification)__value);
            __builder.CloseComponent();
        }

        #region Properties

        ModalAddNotification AddNotificationModalRef { get; set; }

        /// <summary>
        /// Kept in a field so Dispose can pass the very same delegate instance to -=; a fresh
        /// lambda there would not match and the subscription would remain.
        /// </summary>
        private Action _openAddNotificationModalHandler;
        #endregion

        #region Life Cycle
        protected override void OnInitialized()
        {
            _openAddNotificationModalHandler = async () =>
            {
                await OpenAddNotificationModal();
            };
            AddNotificationModalStateService.OnStateChanged += _openAddNotificationModalHandler;
        }
        #endregion

        #region Methods

        private async Task OpenAddNotificationModal()
        {
            // Assigned before Open so the modal starts from a new notification object rather than
            // the one from its last use.
            AddNotificationModalRef.NewNotification = new Domain.Notification();
            await AddNotificationModalRef.Instance.Open();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Unsubscribe on Dispose
        /// </summary>
        public void Dispose()
        {
            AddNotificationModalStateService.OnStateChanged -= _openAddNotificationModalHandler;
        }
        #endregion

        #region DI
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        #endregion
    }
}
