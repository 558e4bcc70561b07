/*
 * Shows the chat for one bot, whose id comes from the route, and only when that bot allows
 * anonymous access. Initialization loads the bot into the shared selected-contact state and then
 * requests an anonymous token for it. It then subscribes one handler to two state services so the
 * page re-renders whenever either changes. If the bot is missing or not anonymous, the page goes
 * to the unauthorized page. Dispose removes the handler that initialization added.
 */
using Blazored.LocalStorage;
using Markdig.Extensions.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Bases;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat;
using Pelvonor.Product.Guru.Chat.Pages.Conversation.BaseStateServices;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Conversation;

[Route("/Conversation/{BotId}")]
public class Conversation : ConversationBaseStateServices, IDisposable
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    [Parameter]
    public string BotId { get; set; }

    [Inject]
    private SpinnerStateServices<bool> SpinnerStateServices { get; set; }

    private ContactBot _selectedContact;
    private bool _isSubscribed;
    private bool IsLoading = true;
    private Action _updateHandler;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until initialization clears IsLoading, which happens only on the
        // anonymous branch.
        if (!IsLoading)
        {
            builder.OpenComponent<ChatContainer>(0);
            builder.CloseComponent();
        }
    }

    #region Life Cycle

    /// <summary>
    /// firstRender is ignored, so both script functions run after every render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await JsRuntime.InvokeVoidAsync("InitPage_ChatMessage");
        await JsRuntime.InvokeVoidAsync("LightLayoutMode");
    }

    protected override async Task OnInitializedAsync()
    {
        await JsRuntime.InvokeVoidAsync("LightLayoutMode");
        ExternalConversation.StateValue = true;
        // Guid.Parse throws FormatException when BotId is not GUID text, so such a route fails
        // before any other check.
        SelectedContactStateService.Bot = await _botApiServices.GetById(System.Guid.Parse(BotId));
        _selectedContact = SelectedContactStateService.Bot;

        // A null bot or an AllowAnonymous that is false both take the else branch.
        if (_selectedContact?.AllowAnonymous == true)
        {
            // The flag is set only here, so each component instance subscribes at most once.
            if (!_isSubscribed)
            {
                await _apiAuthServices.GetAnonymousToken(System.Guid.Parse(BotId));

                if (Navigation.Uri.ToLower().Contains("?oti="))
                {
                    try
                    {
                        var uri = new Uri(Navigation.Uri);
                        HttpUtility.ParseQueryString(uri.Query);
                    }
                    catch
                    {
                    }
                }

                // The delegate is kept in a field so Dispose can remove this same instance,
                // because a new lambda would not match.
                _updateHandler = async () => { await Update(); };
                ExternalConversation.OnStateChanged += _updateHandler;
                SelectedContactStateService.OnStateChanged += _updateHandler;
                _isSubscribed = true;
            }

            IsLoading = false;
            SpinnerStateServices.StateValue = false;
        }
        else
        {
            Navigation.NavigateTo("/Errors/Unauthorized");
        }

    }
    #endregion

    private async Task Update()
    {
        // InvokeAsync runs StateHasChanged on the renderer's context, since the events may be
        // raised from elsewhere.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // When nothing was subscribed, _updateHandler is null and removing it changes nothing.
        ExternalConversation.OnStateChanged -= _updateHandler;
        SelectedContactStateService.OnStateChanged -= _updateHandler;
    }
}
