/*
 * Renders fixed markup: a brand box whose logo image links to the site root, set to the box width
 * with a negative margin pulling it 30px past each edge.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Menu.MenuElements
{
    public class LeftMainMenoGuruLogo : ComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"navbar-brand-box\"><a href=\"/\" class=\"logo logo-dark\"><span class=\"logo-sm\"><img alt=\"Northwind\" src=\"Northwind-guru-Logo.png\" style=\"margin:-30px\" width=\"100%\"></span></a></div>");
        }
    }
}
