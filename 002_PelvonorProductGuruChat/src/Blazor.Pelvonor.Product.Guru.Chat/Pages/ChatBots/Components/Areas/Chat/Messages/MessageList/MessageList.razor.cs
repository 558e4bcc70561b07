using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Application.Models.Response.Chat;
using RatingInteractionDto = Pelvonor.Product.Guru.Application.Models.Response.Chat.RatingInteractionDto;
using Pelvonor.Product.Guru.Chat.StateServices;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.Messages;

public abstract partial class MessageListComponentBase : ComponentBase
{
    protected Virtualize<ChatMessage> VirtualizeComponent { get; set; } = null!;

    protected override void OnInitialized()
    {
        Stateservices.OnChange += StateHasChanged;
    }

    public async void ScrollToCertainElement(string elementId)
    {
        await JsRuntime.InvokeVoidAsync("Scrollfunction", elementId, 0);
    }

    public void Dispose()
    {
        Stateservices.OnChange -= StateHasChanged;
        GC.SuppressFinalize(this);
    }
}
