/*
 * Base component that collects injected services for conversation components that derive from it:
 * the JavaScript runtime, contact-bot selection state, a bool external-conversation state, the bot
 * and auth API clients, navigation and authentication helpers. It renders nothing itself. Blazor
 * sets every [Inject] property before initialization runs, so derived components can use them from
 * OnInitialized onward.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.ApiServices;

namespace Pelvonor.Product.Guru.Chat.Pages.Conversation.BaseStateServices;

public class ConversationBaseStateServices : ComponentBase
{
    [Inject]
    protected IJSRuntime JsRuntime { get; set; }

    [Inject]
    public ContactBotStateServices SelectedContactStateService { get; set; }

    [Inject]
    public ExternalConversationState<bool> ExternalConversation { get; set; }

    [Inject]
    public IBotApiServices _botApiServices { get; set; }
    [Inject]
    protected NavigationManager Navigation { get; set; }
    [Inject]
    public Authenticate Authenticate { get; set; }
    [Inject]
    public IApiAuthServices _apiAuthServices { get; set; }
    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; }
}
