/*
 * Renders a loading bar whose visibility follows IsLoading, which a parent flips by calling Show
 * or Hide through a component reference. Initialization copies AutoLoading into IsLoading, so by
 * default the bar is visible from the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;


namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class LoadingBar : ComponentBase
    {
        [Parameter]
        public bool AutoLoading { get; set; } = true;
        [Parameter]
        public string Color { get; set; } = "#FFE600";
        [Inject] ClaimsChecker ClaimsChecker { get; set; }
        public bool IsLoading { get; private set; }
        /// <summary>
        /// A new id is made per instance, so several bars on one page get distinct element ids.
        /// </summary>
        private Guid _progressId = Guid.NewGuid();
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", _progressId);
            builder.AddAttribute(2, "class", "loading-general-ey");
            // Visibility is set by a display style rather than by leaving out markup, so the inner
            // bar element is rendered in both states.
            builder.AddAttribute(3, "style", "display: " + (IsLoading ? "block" : "none") + ";");
            builder.AddAttribute(4, "b-0aridg3gej");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "progress-bar-ey");
            builder.AddAttribute(7, "style", "background-color: " + Color);
            builder.AddAttribute(8, "b-0aridg3gej");
            builder.CloseElement();
            builder.CloseElement();
        }
        public void Show()
        {
            IsLoading = true;
            // StateHasChanged queues a re-render, so the display style updates without waiting for
            // a parameter change.
            StateHasChanged();
        }
        public void Hide()
        {
            IsLoading = false;
            StateHasChanged();
        }
        protected override Task OnInitializedAsync()
        {
            IsLoading = AutoLoading;
            if (AutoLoading)
                Show();
            return Task.CompletedTask;
        }
    }

}
