/*
 * Completes single sign-on after each render. When the URL carries a pid value and nobody is
 * authenticated, it logs in with that value through Authenticate. It then sends an authenticated
 * user to the first page their claims allow, and anyone else to /Errors/AccessDenied.
 */
using Microsoft.AspNetCore.Components;
using System.Web;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.Security;

[Route("/security/sso")]
public class Sso : ComponentBase
{
    #region [ Services ]

    [Inject] private AuthStateServices AuthStateServices { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IUserApiServices UserApiServices { get; set; } = null!;

    [Inject] private Authenticate Authenticate { get; set; } = null!;
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;

    #endregion

    #region [ On Initialized ]

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The test needs "?pid=" literally in the lowercased URL, so pid must be the first query
        // parameter; "/security/sso?x=1&pid=5" skips login.
        if (Navigation.Uri.ToLower().Contains("?pid=") && !AuthStateServices.IsAuthenticated())
        {
            var query = HttpUtility.ParseQueryString(new Uri(Navigation.Uri).Query);
            await Authenticate.Login(query["pid"]!);
        }

        Navigation.NavigateTo(AuthStateServices.IsAuthenticated()
            ? UrlByClaims() : "/Errors/AccessDenied", false);
    }

    /// <summary>
    /// Checks run in a fixed priority order and the first allowed one wins; a user allowed none of
    /// them gets "/", which Index forwards to /ChatBots.
    /// </summary>
    private string UrlByClaims()
    {
        if (ClaimsChecker.IsAllowed("Chat with Bots", "Create Bots"))
        {
            return "/ChatBots";
        }
        if (ClaimsChecker.IsAllowed("List Users", "Create Users"))
        {
            return "/Users";
        }
        if (ClaimsChecker.IsAllowed("Build Documents"))
        {
            return "/Documents/Builder";
        }
        if (ClaimsChecker.IsAllowed("Save Response", "Share Response"))
        {
            return "/SavedMessages";
        }
        return "/";
    }

    #endregion
}
