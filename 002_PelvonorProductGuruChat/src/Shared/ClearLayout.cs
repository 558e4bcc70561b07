/*
 * Renders the routed page inside a main element and one layout-wrapper div, with no menu,
 * MudBlazor providers, overlay or hub connection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared
{
    public class ClearLayout : LayoutComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "main");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "layout-wrapper");
            __builder.AddContent(3, Body);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
