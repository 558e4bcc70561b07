/*
 * Renders a prompt engineering top bar with a fixed title and badge on the left and, in a narrow
 * right column, one button per entry of the Buttons parameter. Each button shows the entry's mdi
 * icon followed by the text Save. When clicked, it runs that entry's Handler through the
 * component's InvokeAsync.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Models.Component;


namespace Pelvonor.Product.Guru.Chat.Pages.Prompting.Components
{
    public class PartialPromptTopBar : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "p-3 p-lg-4 user-chat-topbar");
            __builder.AddAttribute(2, "style", "padding: 15px 24px; position:relative ; z-index:1;");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "row align-items-center");
            __builder.AddMarkupContent(5, "<div class=\"col-sm-10 col-8\"><div class=\"d-flex align-items-center\"><div class=\"flex-grow-1 overflow-hidden\"><div class=\"d-flex align-items-center\"><div class=\"flex-grow-1 overflow-hidden\"><h6 class=\"text-truncate mb-0 font-size-18\"><a class=\"user-profile-show text-reset\">Prompt Engineering</a></h6>\r\n                            <span class=\"badge badge-success\" style=\"color: #fff;background-color: #343a40;\">Feature Learning | Zero Shot Learning | Master Prompt </span></div></div></div></div></div>\r\n        ");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "col-sm-2 col-4");
            // With Buttons null or empty, the right column is still emitted but stays empty, so
            // the title column keeps its col-sm-10 width.
            if (this.Buttons != null && Enumerable.Any(this.Buttons))
            {
                // The foreach variable is fresh on each pass, so each onclick closure captures its
                // own item and calls that item's Handler rather than the last one's.
                foreach (BtnOptions? item in this.Buttons)
                {
                    // Sequence numbers 8 to 14 repeat on every iteration, which is how Blazor
                    // expects loop output to be numbered; the repeated buttons are then matched by
                    // their order.
                    __builder.OpenElement(8, "button");
                    __builder.AddAttribute(9, "type", "button");
                    __builder.AddAttribute(10, "class", "btn btn-main");
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(11, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (Func<Task>)(async () =>
                    {
                        await this.InvokeAsync(item.Handler);
                        return;
                    })));
                    __builder.OpenElement(12, "i");
                    // Example: an Icon of content-save yields the class mdi mdi-content-save.
                    __builder.AddAttribute(13, "class", "mdi mdi-" + item.Icon);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(14, " Save\r\n                    ");
                    __builder.CloseElement();
                }
            }
            // Closes, in order, the button column, the row and the outer top-bar div.
            __builder.CloseElement(); // end div
            __builder.CloseElement(); // end div
            __builder.CloseElement(); // end div
        }
        #region Properties

        [Parameter]
        public List<BtnOptions> Buttons { get; set; }

        #endregion

        #region DI
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        #endregion
    }
}
