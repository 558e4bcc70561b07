/*
 * Renders only a static "Logout" heading at /security/Logout, using ClearLayout in place of the
 * default layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared;

namespace Pelvonor.Product.Guru.Chat.Pages.Security;

[Route("/security/Logout")]
[Layout(typeof(ClearLayout))]
public class Logout : ComponentBase
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Logout</h3>");
    }
}
