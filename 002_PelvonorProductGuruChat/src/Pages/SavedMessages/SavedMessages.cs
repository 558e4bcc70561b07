/*
 * Routable page at /SavedMessages, shown inside LeftMenuLayout. Its left sidebar stacks a tenant
 * selector, the saved-message search and a scrollable saved-message list. MainSavedMessage follows
 * the sidebar as the detail panel. The page passes no parameters, so the children coordinate only
 * through their own shared state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Bases;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.Tenant;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Components;
using Pelvonor.Product.Guru.Chat.Shared.Authenticated;
using Pelvonor.Product.Guru.Chat.Shared.Component;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages;

[Route("/SavedMessages")]
[Layout(typeof(LeftMenuLayout))]
public class SavedMessages : MenuBasePage
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "chat-leftsidebar");

        builder.OpenComponent<TenantSelector>(2);
        builder.CloseComponent();

        builder.OpenComponent<SavedMessageSearch>(4);
        builder.CloseComponent();

        builder.OpenComponent<ScrollContainer>(6);
        // The list is handed over as the ScrollContainer's ChildContent fragment, so it renders
        // inside the scroll area.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SavedMessageList>(8);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<MainSavedMessage>(10);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sets the inherited page title and the menu key that MenuBasePage uses for this page, before
    /// the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        Title = "SavedMessages";
        MenuElement = "SavedMessages";
    }
}
