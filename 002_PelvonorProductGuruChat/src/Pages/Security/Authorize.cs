/*
 * Builds a relay-state string and navigates to the authorize URL that IAuthServices returns for
 * it. The string is AppCode plus a fresh GUID minus its first eight characters, with one
 * dash-separated piece replaced by "0000".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.Security;

[Route("/security/authorize")]
public class Authorize : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthServices AuthServices { get; set; } = null!;
    [Inject] private IConfiguration Configuration { get; set; } = null!;
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;


    protected override async Task OnInitializedAsync()
    {
        var appCode = Configuration["AppCode"];
        var rand = Guid.NewGuid().ToString();
        var uid = appCode + rand.Substring(8, rand.Length - 8);
        // With GUID "aaaaaaaa-bbbb-..." and a dash-free AppCode, index 1 picks "bbbb"; Replace
        // then swaps every occurrence of it.
        var sid = uid.Split('-')[1];
        var relayState = uid.Replace(sid, "0000") ?? "";
        var url = await AuthServices.GetAuthorizeUrl(relayState);
        Navigation.NavigateTo(url);
    }
}
