/*
 * Wraps ChildContent in fixed scroll-wrapper markup that carries simplebar class names and a
 * data-simplebar attribute, and leaves the sizing to page script. After each render, not only the
 * first, it checks whether the script function can be called. When the check fails it imports the
 * script module, then passes the captured outer div to setScrollContainerMaxHeight.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class ScrollContainer:ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        [Inject] ClaimsChecker ClaimsChecker { get; set; }
        /// <summary>
        /// The capture fills this during rendering, so it can only be used from OnAfterRenderAsync
        /// onward.
        /// </summary>
        ElementReference scrollDivRef;
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "data-simplebar", "init");
            builder.AddAttribute(2, "style", "height: 100%");
            builder.AddElementReferenceCapture(3, value => scrollDivRef = value);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "simplebar-wrapper");
            // The -24px margin offsets the 24px padding set on simplebar-content, which keeps the
            // content aligned with the outer div's edges.
            builder.AddAttribute(6, "style", "margin: -24px;");
            builder.AddMarkupContent(7, "<div class=\"simplebar-height-auto-observer-wrapper\"><div class=\"simplebar-height-auto-observer\"></div></div>\r\n        ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "simplebar-mask");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "simplebar-offset");
            builder.AddAttribute(12, "style", "right: 0px; bottom: 0px;");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "simplebar-content-wrapper");
            builder.AddAttribute(15, "style", "height: 100%; overflow: hidden;");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "simplebar-content");
            builder.AddAttribute(18, "style", "padding: 24px;");
            // Caller content goes into the innermost div, and that div's parent wrapper is
            // rendered with overflow hidden.
            builder.AddContent(19, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(20, "\r\n        <div class=\"simplebar-placeholder\" style=\"width: auto; height: 148px;\"></div>");
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n    ");
            builder.AddMarkupContent(22, "<div class=\"simplebar-track simplebar-horizontal\" style=\"visibility: hidden;\"><div class=\"simplebar-scrollbar\" style=\"width: 0px; display: none;\"></div></div>\r\n    ");
            // Both scrollbar tracks start hidden with zero-size thumbs, so the markup on its own
            // shows no visible scrollbar.
            builder.AddMarkupContent(23, "<div class=\"simplebar-track simplebar-vertical\" style=\"visibility: hidden;\"><div class=\"simplebar-scrollbar\" style=\"height: 0px; display: none;\"></div></div>");
            builder.CloseElement();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {            
            // This runs on every render, so the probe and the height call repeat each time the
            // component re-renders.
            if (!(await JsImported()))
                await JSRuntime.InvokeVoidAsync("import","/assets/js/pages/Components/ScrollContainer.js");
            await JSRuntime.InvokeVoidAsync("setScrollContainerMaxHeight", scrollDivRef);
        }
        /// <summary>
        /// Probes for the script by calling setScrollContainerMaxHeight directly. Any exception,
        /// such as the function not yet being defined, becomes false, which makes the caller import
        /// the module.
        /// </summary>
        private async Task<bool> JsImported()
        {           
            try
            {
                return await JSRuntime.InvokeAsync<bool>("setScrollContainerMaxHeight", "/assets/js/pages/Components/ScrollContainer.js");
            }
            catch (System.Exception)
            {
                return false;
            }
                      
        }
    }
}
