/*
 * Serves the root route by sending the user on to /ChatBots, both when it initializes and after
 * each render. It also re-renders whenever ContactBotStateServices raises OnStateChanged, and
 * unsubscribes on Dispose so the service holds no handler for a disposed page.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Authenticated;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;

namespace Pelvonor.Product.Guru.Chat.Pages;

[Route("/")]
[Layout(typeof(LeftMenuLayout))]
public class Index : ComponentBase, IDisposable
{
    [Inject] private ContactBotStateServices ContactBotStateServices { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;

    protected override Task OnInitializedAsync()
    {
        ContactBotStateServices.OnStateChanged += UpdateIndex;
        Navigation.NavigateTo($"/ChatBots");
        return Task.CompletedTask;
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        // firstRender is not checked, so this redirect repeats after every render.
        Navigation.NavigateTo($"/ChatBots");
        return Task.CompletedTask;
    }


    private void UpdateIndex()
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        ContactBotStateServices.OnStateChanged -= UpdateIndex;
    }
}
