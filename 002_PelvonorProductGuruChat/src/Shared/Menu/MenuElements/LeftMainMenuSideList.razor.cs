/*
 * Side menu that calls the setActiveInMenu script once after the first render, then loads the
 * signed-in user's name and email. AllowView checks that email against an allow list. Logout runs
 * the injected Authenticate service first, then clears local auth state, then navigates to the
 * authorize page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Domain;
using static Pelvonor.Product.Guru.Chat.Global.Configurations;

namespace Pelvonor.Product.Guru.Chat.Shared.Menu.MenuElements
{
    public partial class LeftMainMenuSideList
    {
        [Inject]
        Authenticate Authenticate { get; set; }

        string UserName { get; set; }
        string UserEmail { get; set; }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
                await JsRuntime.InvokeVoidAsync("setActiveInMenu");

            // User details are read after rendering and shown through a new render. Once UserName
            // holds a value, later renders skip this step.
            if (string.IsNullOrEmpty(UserName))
            {
                var currentUser = AuthStateServices.GetAuthenticatedUser();
                UserName = currentUser.Name;
                UserEmail = currentUser.Email;
                await InvokeAsync(StateHasChanged);
            }
        }


        public async Task Logout()
        {
            await Authenticate.Logout();
            AuthStateServices.Logout();
            NavigationManager.NavigateTo("/security/authorize");
        }

        private void OpenChatBotPage()
        {
            NavigationManager.NavigateTo("/ChatBots");
            Console.WriteLine("OpenChatBotPage->new ContactBot");
            StateHasChanged();
        }

        private bool AllowView()
        {
            if (string.IsNullOrEmpty(UserEmail))
            {
                return false;
            }

            // The email is lower-cased before the lookup, so an entry in the Allowed list only
            // matches if it is stored in lower case.
            return Pelvonor.Product.Guru.Chat.Global.Configurations.Allowed.Contains(UserEmail.ToLower());
        }
    }
}
