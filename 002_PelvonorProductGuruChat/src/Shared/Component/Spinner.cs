/*
 * Shows a large, indeterminate MudBlazor circular progress indicator inside a container whose
 * display the IsLoading parameter toggles, so the parent controls visibility by re-rendering with
 * a new value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class Spinner: ComponentBase
    {
        [Parameter] public bool IsLoading { get; set; }
        [Inject] ClaimsChecker ClaimsChecker { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "spinner-container");
            // When hidden, the progress component is still rendered and only not displayed.
            builder.AddAttribute(2, "style", "display: " + (IsLoading ? "block" : "none"));
            builder.OpenComponent<MudProgressCircular>(3);
            builder.AddComponentParameter(4, "Color", Color.Default);
            builder.AddComponentParameter(5, "Indeterminate", true);
            builder.AddComponentParameter(6, "Size", Size.Large);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
