/*
 * Wraps the routed page in a div and a main element after a MudPopoverProvider, which hosts
 * MudBlazor popovers opened by the page. Both elements carry the same bare attribute, which scoped
 * styles can select.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudBlazor.MudPopoverProvider>(5);
            __builder.CloseComponent();
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "b-jfgmkvwrhb");
            __builder.OpenElement(2, "main");
            __builder.AddAttribute(3, "b-jfgmkvwrhb");
            __builder.AddContent(4, Body);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
