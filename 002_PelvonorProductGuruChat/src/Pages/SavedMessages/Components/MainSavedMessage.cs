/*
 * Shows the detail panel of the saved-messages page. When no saved message is selected, it shows
 * only a looping animation. Otherwise it builds a full-height chat frame with the TopSavedMessage
 * header above the SavedMessageConversation body. It re-renders whenever SelectedSavedMessageState
 * raises its change event, and it must drop that subscription in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.BaseStateServices;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Components;

public class MainSavedMessage : SavedMessagesBaseStatesServices, IDisposable
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null selection is the empty state, so the method returns after the placeholder and
        // opens no elements.
        if (SelectedSavedMessageState.StateValue is null)
        {
            builder.AddMarkupContent(0, "<lottie-player src=\"assets/images/json/animation_lohmuc2f.json\" background=\"transparent\" speed=\"1\" style=\"height: 400px; margin-top: 8%;\" loop autoplay></lottie-player>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "user-chat w-100 overflow-hidden");
        builder.AddAttribute(3, "style", "height: 100vh");
        builder.AddMarkupContent(4, "<div class=\"user-chat-overlay\"></div>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "chat-content d-lg-flex");
        builder.AddAttribute(7, "style", "height: 100%");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "w-100 overflow-hidden position-relative");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "id", "users-chat");
        builder.AddAttribute(12, "class", "position-relative");

        builder.OpenComponent<TopSavedMessage>(13);
        builder.CloseComponent();

        builder.OpenElement(15, "div");
        builder.OpenComponent<SavedMessageConversation>(16);
        builder.CloseComponent();
        builder.CloseElement();

        // Closes, innermost first, the divs opened for users-chat, the relative wrapper,
        // chat-content and user-chat.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    
    protected override async Task OnInitializedAsync()
    {
        SelectedSavedMessageState.OnStateChanged += HandleStateChanged;
    }

    /// <summary>
    /// The state event may fire from another component's code path, so InvokeAsync queues
    /// StateHasChanged on this component's renderer context.
    /// </summary>
    private async void HandleStateChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Without this, the shared state would keep a reference to the component and call
        // StateHasChanged on it after disposal.
        SelectedSavedMessageState.OnStateChanged -= HandleStateChanged;
    }
}
