/*
 * Draws the top bar of the built-documents page: a title, a file-type badge and a Build Document
 * button. The button sets StateValue on the shared CreateBuildDocumentStateService back to null
 * and re-renders the bar. The bar also re-renders whenever that service raises OnStateChanged; it
 * subscribes on initialisation and unsubscribes on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Documents.BaseStateServices;

namespace Pelvonor.Product.Guru.Chat.Pages.Documents.Components
{
    public class BuiltDocumentsTopBar : BuiltDocumentsBaseStateServices, IDisposable
    {
        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-3 p-lg-4 user-chat-topbar");
            builder.AddAttribute(2, "style", "padding: 15px 24px; position:relative ; z-index:1;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row align-items-center");
            // The title and badge are static markup with no bound values, so they look the same on
            // every render.
            builder.AddMarkupContent(5, "<div class=\"col-sm-10 col-8\"><div class=\"d-flex align-items-center\"><div class=\"flex-grow-1 overflow-hidden\"><div class=\"d-flex align-items-center\"><div class=\"flex-grow-1 overflow-hidden\"><h6 class=\"text-truncate mb-0 font-size-18\"><a class=\"user-profile-show text-reset\">Built Documents</a></h6>\r\n                            <span class=\"badge badge-success\" style=\"color: #fff;background-color: #343a40;\">Word, Power Point</span></div></div></div></div></div>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-sm-2 col-4");

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenModal));
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "btn btn-main");
            builder.AddMarkupContent(12, "<i class=\"mdi mdi-file-document-edit\"></i> Build Document");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Subscribes before the first render, unlike BuiltDocuments, and has no async work to do,
        /// so it returns a completed task.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            CreateBuildDocumentStateService.OnStateChanged += RefreshState;


            return Task.CompletedTask;
        }

        /// <summary>
        /// Declared async void because the event expects a void handler; InvokeAsync moves the
        /// re-render onto the renderer's context when the event is raised from elsewhere.
        /// </summary>
        private async void RefreshState()
        {
            await InvokeAsync(StateHasChanged);
        }

        private async Task OpenModal()
        {
            // Clears the shared state value before this bar re-renders.
            CreateBuildDocumentStateService.StateValue = null;
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Removes the handler so the shared service no longer references this component once it is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            CreateBuildDocumentStateService.OnStateChanged -= RefreshState;
        }

    }
}
