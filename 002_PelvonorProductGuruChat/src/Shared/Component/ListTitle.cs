/*
 * Renders a titled list header: an outer container div holding a text div with the caller's
 * ChildContent, followed by a fixed decorative line block. The markup is built directly with
 * RenderTreeBuilder calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class ListTitle:ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Inject] ClaimsChecker ClaimsChecker { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 8 are fixed literals so Blazor's diff can match each frame
            // across renders, so each call site must keep its number.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-list-title");
            builder.AddAttribute(2, "b-m1blf27n3x");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "text-list-title");
            builder.AddAttribute(5, "b-m1blf27n3x");
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n    ");
            builder.AddMarkupContent(8, "<div class=\"line-text-title-container\" b-m1blf27n3x><div class=\"line-list-title\" b-m1blf27n3x></div></div>");
            builder.CloseElement();
        }
    }
}
