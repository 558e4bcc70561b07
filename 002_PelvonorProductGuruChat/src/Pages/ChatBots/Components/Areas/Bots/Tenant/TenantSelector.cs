/*
 * Renders a tenant dropdown that lists tenant ACLs, marks the user's current tenant with a check
 * icon, and offers permitted users a New Tenant button that opens the modal hosted at the end of
 * the tree. At init the list comes from TenantAclListState when it is non-empty; otherwise it
 * comes from TenantAclApi and is written back to that state. One stored delegate is subscribed to
 * both the list and selected-tenant change events, so Dispose can remove the same instance.
 * Picking a tenant switches it server-side and then reloads the whole page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.BotList;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.Tenant
{
    public class TenantSelector : ChatMessageBaseStateServices, IDisposable
    {
        [Inject]
        private AuthStateServices AuthStateServices { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
        
        /// <summary>
        /// The reference capture at the end of BuildRenderTree fills this, so it stays null until
        /// the first render completes.
        /// </summary>
        private ModalAddTenant ModalAddTenant { get; set; }

        private List<TenantACL> Tenants { get; set; } = new();

        /// <summary>
        /// Kept in a field because unsubscribing needs the exact delegate instance; a new lambda in
        /// Dispose would not match.
        /// </summary>
        private Action _onStateChanged;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "px-4 pt-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex align-items-start");
            builder.AddAttribute(4, "style", "padding-top: 8px");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ml-auto");
            builder.AddMarkupContent(7, "<a class=\"nav-link dropdown-toggle\" href=\"#\" role=\"button\" data-bs-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"true\" style=\"padding-top: 0px;padding-right: 0px;padding-left: 5px;padding-bottom: 0px;\"><i class=\"bx bxs-grid text-white\" style=\"font-size: 20px;\"></i></a>\r\n            ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "dropdown-menu");
            builder.AddAttribute(10, "data-popper-placement", "top-start");
            builder.AddAttribute(11, "style", "position: absolute; inset: auto auto 0px 0px; margin: 0px; transform: translate3d(0px, -57.25px, 0px);");

            foreach (var tenant in Tenants)
            {
                // Only the icon class is used; the tuple's text class is discarded.
                var (_, iconCss) = HandleActiveTenantCss(tenant);

                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "dropdown-item d-flex align-items-center justify-content-between text-white");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleActiveTenant(tenant.TenantId)));
                builder.AddContent(15, tenant.TenantName);
                builder.AddMarkupContent(16, "\r\n                        ");
                builder.OpenElement(17, "i");
                builder.AddAttribute(18, "class", iconCss);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The New Tenant entry shows when the parameterless claims check passes or when the
            // user's lowercased email is in Configurations.Allowed.
            if (ClaimsChecker.IsAllowed() || Configurations.Allowed.Contains(AuthStateServices.GetAuthenticatedUser().Email.ToLower()))
            {
                builder.AddMarkupContent(19, "<div class=\"dropdown-divider\"></div>\r\n                    ");
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "dropdown-item d-flex align-items-center justify-content-between text-white");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModalAddTenant.Instance.Open(null, null)));
                builder.AddMarkupContent(23, "<span class=\"text-left\">New Tenant</span>\r\n                        <i class=\"bx bx-plus-circle\"></i>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n\r\n\r\n");

            builder.OpenComponent<ModalAddTenant>(25);
            builder.AddComponentReferenceCapture(26, value => ModalAddTenant = (ModalAddTenant)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            if (TenantAclListState.StateValue == null || !TenantAclListState.StateValue.Any())
            {
                Tenants = await TenantAclApi.Get();
                TenantAclListState.StateValue = Tenants;
            }
            else
            {
                Tenants = TenantAclListState.StateValue;
            }

            // Filled only when there is no user or the user has no email, so an already loaded
            // selected user is kept.
            if (SelectedTenantState.User is null or { Email: null })
                SelectedTenantState.User = AuthStateServices.GetAuthenticatedUser();

            // The handler only re-renders; it does not copy a changed state list into Tenants.
            _onStateChanged = async () => await UpdateTenantSelectorComponent();

            TenantAclListState.OnStateChanged += _onStateChanged;

            SelectedTenantState.OnStateChanged += _onStateChanged;

            await UpdateTenantSelectorComponent();
        }

        private async Task HandleActiveTenant(Guid tenantId)
        {
            // The tenant change is awaited before navigating. forceLoad makes the browser fetch
            // the URL from the server instead of routing in-app, so all in-memory component state
            // starts over.
            await UserApi.ChangeTenant(tenantId);
            NavigationManager.NavigateTo($"/security/sso?pid={Configurations.Pid}", forceLoad: true);
        }

        /// <summary>
        /// Returns (text class, icon class). Example: with current tenant T1, T1 gets
        /// ('text-primary', 'mdi mdi-check-circle') and every other tenant gets ('', 'bx
        /// bx-circle'). A null user or unset CurrentTenantId gives every tenant the plain circle.
        /// </summary>
        private Tuple<string, string> HandleActiveTenantCss(TenantACL tenantAcl)
        {
            if (SelectedTenantState.User == null || SelectedTenantState.User.CurrentTenantId == default)
            {
                return Tuple.Create("", "bx bx-circle");
            }

            if (SelectedTenantState.User.CurrentTenantId != tenantAcl.TenantId)
            {
                return Tuple.Create("", "bx bx-circle");
            }

            return Tuple.Create("text-primary", "mdi mdi-check-circle");
        }

        private async Task Update()
        {
            // Unlike the event handler, this copies the state list into Tenants before
            // re-rendering.
            Tenants = TenantAclListState.StateValue;
            await UpdateTenantSelectorComponent();
        }

        private async Task UpdateTenantSelectorComponent()
        {
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            TenantAclListState.OnStateChanged -= _onStateChanged;
            SelectedTenantState.OnStateChanged -= _onStateChanged;
        }
    }
}
