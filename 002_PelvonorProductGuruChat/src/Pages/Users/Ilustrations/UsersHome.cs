/*
 * Renders only the UserManagement component, passing no parameters, with no route attribute or
 * state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Ilustrations
{
    public class UsersHome : ComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<UserManagement>(0);
            builder.CloseComponent();
        }
    }
}
