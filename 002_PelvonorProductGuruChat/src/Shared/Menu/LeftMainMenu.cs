/*
 * Renders the left menu as a side-menu div, laid out as a column on large screens, holding only
 * LeftMainMenuSideList; it takes no parameters, so every page using LeftMenuLayout gets the same
 * list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Menu.MenuElements;

namespace Pelvonor.Product.Guru.Chat.Shared.Menu
{
    public class LeftMainMenu : ComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "side-menu flex-lg-column");
            __builder.OpenComponent<LeftMainMenuSideList>(2);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
