/*
 * Renders a fixed Bootstrap dropdown: a vertical-dots toggle whose menu holds a Remove button with
 * a trash icon. It emits one markup string and takes no parameters or state, so every instance
 * renders identically.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.Areas.UsersList.ItemOption;

public class UserItemOption : ComponentBase
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Raw markup becomes a single frame, so Blazor treats the dropdown as opaque and does not
        // diff anything inside it.
        builder.AddMarkupContent(0,
            "<div class=\"dropdown\"><a class=\"text-muted\" data-bs-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\"><i class=\"bx bx-dots-vertical-rounded align-middle\"></i></a>\r\n" +
            "    <div class=\"dropdown-menu dropdown-menu-end\"><button class=\"d-flex align-items-center justify-content-between dropdown-item\">Remove<i class=\"bx bx-trash ms-2 text-muted\"></i></button></div></div>");
    }
}
