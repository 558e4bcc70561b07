using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.BaseStateServices;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Components;

/// <summary>
/// The top bar shows the name of the currently selected saved message.
/// </summary>
public class TopSavedMessage : SavedMessagesBaseStatesServices, IDisposable
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = default!;
    [Inject] NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// The handler is kept in a field so that Dispose removes the same delegate that was added.
    /// </summary>
    Action? _onSelectedChanged;

    protected override async Task OnInitializedAsync()
    {
        // Redraws whenever the selection changes. InvokeAsync is used because the event can fire
        // outside this component's render context.
        _onSelectedChanged = async () => { await InvokeAsync(StateHasChanged); };
        SelectedSavedMessageState.OnStateChanged += _onSelectedChanged;
    }

    public void Dispose()
    {
        SelectedSavedMessageState.OnStateChanged -= _onSelectedChanged;
    }
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "p-3 p-lg-4 user-chat-topbar");
        __builder.AddAttribute(2, "style", "padding: 15px 24px;");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "row align-items-center");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "col-sm-10 col-8");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "d-flex align-items-center");
        __builder.AddMarkupContent(9, "<div class=\"flex-shrink-0 d-block d-lg-none me-3\"><a href=\"javascript: void(0);\" class=\"user-chat-remove font-size-18 p-1\"><i class=\"bx bx-chevron-left align-middle\"></i></a></div>\r\n                ");
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "flex-grow-1 overflow-hidden");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "d-flex align-items-center");
        __builder.AddMarkupContent(14, "<div class=\"flex-shrink-0 chat-user-img online user-own-img align-self-center me-3 ms-0\"></div>\r\n                        ");
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "flex-grow-1 overflow-hidden");
        __builder.OpenElement(17, "h6");
        __builder.AddAttribute(18, "class", "text-truncate mb-0 font-size-18");
        __builder.OpenElement(19, "a");
        __builder.AddAttribute(20, "class", "user-profile-show text-reset");
        // This expects a selected message, because StateValue is read here without a null check.
        __builder.AddContent(21, SelectedSavedMessageState.StateValue.Name);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\r\n                            <span class=\"badge badge-success\" style=\"color: #fff;background-color: #343a40;\"></span>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\r\n        ");
        __builder.AddMarkupContent(24, "<div class=\"col-sm-2 col-4\"><button type=\"button\" class=\"btn btn-action\">\r\n                Share Message\r\n            </button></div>");
        __builder.CloseElement();
        __builder.CloseElement();
    }

}
