/*
 * Lays out the chat page's left sidebar: a tenant selector, then the bot search box, then the
 * grouped bot list inside a scroll container. No parameters are passed to these child components.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.BotList;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.Tenant;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots
{
    public class BotsContainer: ComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "chat-leftsidebar");

            builder.OpenComponent<TenantSelector>(2);
            builder.CloseComponent();
            // Adds only whitespace between the sidebar's parts.
            builder.AddMarkupContent(3, "\r\n\r\n    ");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "mt-11");
            builder.OpenComponent<BotSearch>(6);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n    ");

            // The group list is handed over as a RenderFragment so ScrollContainer places it;
            // sequence 10 belongs to that nested builder, not the outer sequence.
            RenderFragment groupList = child =>
            {
                child.OpenComponent<BotGroupList>(10);
                child.CloseComponent();
            };

            builder.OpenComponent<ScrollContainer>(8);
            builder.AddAttribute(9, "ChildContent", groupList);
            builder.CloseComponent();

            // Closes the chat-leftsidebar div opened first, so all three parts sit inside it.
            builder.CloseElement();
        }
    }
}
