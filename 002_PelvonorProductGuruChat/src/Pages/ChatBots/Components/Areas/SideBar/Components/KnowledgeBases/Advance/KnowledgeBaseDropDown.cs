/*
 * Blazor component whose render tree is a single fixed h3 heading, written as static markup, with
 * no parameters, state-dependent output or event handlers.
 */
using Pelvonor.Product.Guru.Chat.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Advance;

public class KnowledgeBaseDropDown : ComponentBase
{
    [Inject] 
    private ClaimsChecker ClaimsChecker { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>KnowledgeBaseDropDown</h3>");
    }
}
