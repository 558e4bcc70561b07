/*
 * Base page for menu pages. After every render, not only the first, it calls the JavaScript
 * function setActiveMenuIcon with MenuElement, which stays null unless a subclass assigns it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Pelvonor.Product.Guru.Chat.Bases
{
    public class MenuBasePage : ComponentBase
    {
        protected string? Title { get; set; }
        protected string? MenuElement { get; set; }

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await JSRuntime.InvokeVoidAsync("setActiveMenuIcon", MenuElement);
        }
    }
}
