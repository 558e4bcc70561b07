/*
 * Shows a session-closed dialog built on the shared Modal component, with a fixed title, body text
 * and one Ok button. The component never opens itself: it captures the rendered Modal into
 * Instance, and LeftMenuLayout calls Instance.Open() when the hub reports a closed session. Both
 * the Ok button and the Modal's OnClose callback run Close, which reloads the app at the root.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;

namespace Pelvonor.Product.Guru.Chat.Shared.Modals
{
    public class ExpiredSessionModal : ComponentBase
    {
        #region "Properties"

        /// <summary>
        /// Null until this component has rendered, because the reference capture at the end of
        /// BuildRenderTree is what sets it.
        /// </summary>
        public Modal Instance { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        #endregion

        #region "Actions"

        /// <summary>
        /// forceLoad true restarts the app from the server instead of navigating in place, and
        /// replace true leaves no history entry for the closed page.
        /// </summary>
        private void Close()
        {
            Navigation.NavigateTo("/", true, true);
        }

        #endregion

        #region RenderFragments
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Modal>(0);
            // Any close of the Modal, not only the Ok button, ends in the same reload.
            __builder.AddComponentParameter(1, "OnClose", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Action(Close))));
            __builder.AddAttribute(2, "Title", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
            {
                __builder2.AddMarkupContent(3, "\r\n        Session Closed\r\n    ");
            }
            ));
            __builder.AddAttribute(4, "Body", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
            {
                __builder2.AddMarkupContent(5, "<p>Your session was closed, please log in again.</p>");
            }
            ));
            __builder.AddAttribute(6, "Footer", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
            {
                __builder2.OpenElement(7, "button");
                __builder2.AddAttribute(8, "type", "button");
                __builder2.AddAttribute(9, "class", "btn btn-action-modal");
                __builder2.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(Close)));
                __builder2.AddContent(11, "Ok");
                __builder2.CloseElement();
            }
            ));
            __builder.AddComponentReferenceCapture(12, (__value) => {
                Instance = (Modal)__value;
            }
            );
            __builder.CloseComponent();
        }
        #endregion
    }
}
