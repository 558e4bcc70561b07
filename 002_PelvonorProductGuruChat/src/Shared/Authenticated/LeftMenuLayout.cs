/*
 * Lays out the signed-in screen: MudBlazor theme, dialog, snackbar and popover providers, a
 * dimming overlay, the left menu, the routed page and an expired-session modal. On init and after
 * every render it makes sure the shared SignalR hub connection is started and logged in. It also
 * registers one ReceiveCloseSession handler per circuit. A modal state change drives the overlay
 * through OpenOverlay. A close-session message clears the stored token and Pid and shows the
 * captured modal, or reloads the root page if that fails.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Chat.Shared.Menu;
using Pelvonor.Product.Guru.Chat.Shared.Modals;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.EventSubscriptions;
using Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.SignalR;

namespace Pelvonor.Product.Guru.Chat.Shared.Authenticated
{
    public class LeftMenuLayout : LayoutComponentBase
    {
        /// <summary>
        /// Bound to the overlay's Visible parameter; OpenOverlay sets it from
        /// ModalStateService.StateValue and the overlay's VisibleChanged callback writes it back.
        /// </summary>
        private bool _isVisible;

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        private ModalStateService<bool> ModalStateService { get; set; }

        [Inject]
        private SpinnerStateServices<bool> SpinnerStateServices { get; set; }

        [Inject]
        private HubConnectionContainer HubConnectionContainer { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        /// <summary>
        /// The reference capture in BuildRenderTree sets this, so it stays null until the layout
        /// has rendered once; CloseSession's catch covers that null case.
        /// </summary>
        private ExpiredSessionModal? SessionModalRef { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudBlazor.MudThemeProvider>(0);
            __builder.AddComponentParameter(1, "IsDarkMode", true);
            __builder.CloseComponent();
            __builder.AddMarkupContent(2, "\r\n");
            __builder.OpenComponent<MudBlazor.MudDialogProvider>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n");
            __builder.OpenComponent<MudBlazor.MudSnackbarProvider>(5);
            __builder.CloseComponent();
            __builder.OpenComponent<MudBlazor.MudPopoverProvider>(25);
            __builder.CloseComponent();
            __builder.AddMarkupContent(6, "\r\n");
            __builder.OpenElement(7, "main");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "layout-wrapper d-lg-flex");
            __builder.AddAttribute(10, "style", "height: 100Vh;");
            __builder.OpenComponent<MudBlazor.MudOverlay>(11);
            __builder.AddComponentParameter(12, "DarkBackground", true);
            __builder.AddComponentParameter(13, "ZIndex", 100);
            // With AutoClose false a click on the dark backdrop does not hide it; only OpenOverlay
            // or VisibleChanged changes its visibility.
            __builder.AddComponentParameter(14, "AutoClose", false);
            __builder.AddComponentParameter(15, "Style", "background-color: rgba(0, 0, 0, 0.7)");
            __builder.AddComponentParameter(16, "Visible", _isVisible);
            __builder.AddComponentParameter(17, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _isVisible = value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(18, "\r\n        ");
            __builder.OpenComponent<LeftMainMenu>(19);
            __builder.CloseComponent();
            __builder.AddMarkupContent(20, "\r\n        ");
            __builder.AddContent(21, Body);
            __builder.AddMarkupContent(22, "\r\n        ");
            __builder.OpenComponent<ExpiredSessionModal>(23);
            __builder.AddComponentReferenceCapture(24, (__value) =>
            {
                SessionModalRef = (ExpiredSessionModal)__value;
            });
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            
            ModalStateService.OnStateChanged += async () =>
            {
                await OpenOverlay();
            };
            SpinnerStateServices.StateValue = false;

            await CheckServerConnection();
        }

        /// <summary>
        /// firstRender is ignored: the connection check runs after each render, so a hub that
        /// dropped between renders is restarted on the next one.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await CheckServerConnection();
        }

        /// <summary>
        /// Loops while the hub is Disconnected, calling StartAsync and then sending Login with the
        /// stored JWT and the tag "Layout"; an exception from either call propagates to the
        /// lifecycle method. The flag keeps the handler block to once per circuit, since SignalR On
        /// adds another handler on each call and repeated renders would otherwise run CloseSession
        /// several times per message.
        /// </summary>
        private async Task CheckServerConnection()
        {
            while (HubConnectionContainer.GetHubConnection().State == HubConnectionState.Disconnected)
            {
                await HubConnectionContainer.GetHubConnection().StartAsync();
                await HubConnectionContainer.GetHubConnection().SendAsync("Login", Configurations.JwtToken, "Layout");
            }

            if (!HubConnectionEvents.CloseSessionEventsListen)
            {
                // The Guid payload is ignored; any ReceiveCloseSession message ends the session
                // here.
                HubConnectionContainer.GetHubConnection().On<Guid>("ReceiveCloseSession", async (token) =>
                {
                    await CloseSession();
                });
                HubConnectionEvents.CloseSessionEventsListen = true;
            }
        }

        private async Task CloseSession()
        {
            Configurations.JwtToken = null;
            Configurations.Pid = null;
            try
            {
                // If SessionModalRef is null the expression yields a null Task and awaiting it
                // throws, so an unrendered modal, a null Instance or a failing Open all reach the
                // catch.
                await SessionModalRef?.Instance.Open();
            }
            catch
            {
                // Forces a full reload of the root page and replaces the current history entry, so
                // Back does not return to the closed session.
                Navigation.NavigateTo($"/", true, true);
            }
        }

        private Task OpenOverlay()
        {
            // Only sets the field; the overlay shows the new value when this layout next renders.
            _isVisible = ModalStateService.StateValue;
            return Task.CompletedTask;
        }

    }
}
