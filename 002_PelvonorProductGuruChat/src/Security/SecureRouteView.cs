/*
 * Replaces the normal route view so a page renders only if its path is listed as anonymous or the
 * user is authenticated. Otherwise it sends the user to the authorize page. The check runs on
 * every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;

namespace Pelvonor.Product.Guru.Chat.Security
{
    public class SecureRouteView:RouteView
    {
        [Inject]
        protected NavigationManager Navigation { get; set; }
        [Inject]
        IUserApiServices UserApiServices { get; set; }
        [Inject]
        AuthStateServices AuthStateServices { get; set; }
        [Inject]
        Authenticate Authenticate { get; set; }

        /// <summary>
        /// Entries are matched as substrings of the lowercased path, so each must be lowercase.
        /// "/compare" also matches any path containing it.
        /// </summary>
        private List<string> _anonymousPages = new List<string>()
        {
            "security/logout",
            "security/sso",
            "/security/authorize",
            "/errors/accessdenied",
            "?pid=",
            "/conversation/",
            "/testdev",
            "/errors/unauthorized",
            "/compare"
        };

        protected override void Render(RenderTreeBuilder builder)
        {
            
            if (_anonymousPages.Any(allowed => new Uri(Navigation.Uri).AbsolutePath.ToLower().Contains(allowed)) || AuthStateServices.IsAuthenticated())
            {
                base.Render(builder);
            }
            else
            {
                // The authorize page is itself in the anonymous list, so this redirect doesn't
                // loop back here.
                Navigation.NavigateTo("/security/authorize");
            }
        }
    }
}
