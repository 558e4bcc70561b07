extern alias Chat;
using Bunit;
using Bunit.TestDoubles;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Security;
using Microsoft.Extensions.Configuration;
using Chat::Pelvonor.Product.Guru.Chat.Security;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Tests.Api;

namespace Pelvonor.Product.Guru.Tests.Chat
{
    /// <summary>
    /// Each test class gets one shared ApiFactory through xUnit's class fixture, so data created by
    /// one test is seen by the others in the class.
    /// </summary>
    public class SignInTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public SignInTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>
        /// Signs in at the platform with the e-mail, opens the sso page with the returned pid and
        /// returns the path the page then navigates to.
        /// </summary>
        private async Task<string> ReturnFromPlatform(string email)
        {
            await using var context = ChatFixture.CreateContext(_api);
            var navigation = context.Services.GetRequiredService<BunitNavigationManager>();
            navigation.NavigateTo($"/security/sso?pid={await _api.SignInAtPlatform(email)}");

            context.Render<Sso>();

            return await WaitForNavigation(navigation);
        }

        private static async Task<string> WaitForNavigation(BunitNavigationManager navigation)
        {
            // Polls up to 100 times, 100 ms apart (about ten seconds), for either the bots page or
            // an error page. On timeout it returns the current path, so a stuck sign-in fails the
            // assertion instead of hanging.
            for (var i = 0; i < 100 && !navigation.Uri.Contains("/ChatBots") && !navigation.Uri.Contains("/Errors/"); i++)
                await Task.Delay(100);
            return new Uri(navigation.Uri).AbsolutePath;
        }

        [Fact]
        public async Task The_seeded_admin_comes_back_from_the_platform_to_the_chat_bots_with_a_session_token()
        {
            Assert.Equal("/ChatBots", await ReturnFromPlatform(ApiFactory.Admin));
            // Configurations.TokenId is static, and a non-empty Guid shows the sso page stored a
            // session token.
            Assert.NotEqual(Guid.Empty, Configurations.TokenId);
        }

        [Fact]
        public async Task An_e_mail_with_no_user_is_denied_access()
        {
            Assert.Equal("/Errors/AccessDenied", await ReturnFromPlatform("stranger@pelvonor.example"));
        }

        [Fact]
        public async Task The_authorize_page_sends_the_person_to_the_platform_with_its_state()
        {
            await using var context = ChatFixture.CreateContext(_api);
            // This configuration fixes the login URL, so its #APP_CODE placeholder can be checked
            // against the AppCode value.
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                { ["AppCode"] = "GURU", ["PlatformLogin"] = "http://platform/login?app=#APP_CODE&returnUrl=http://chat/security/sso" }).Build());
            context.Services.AddScoped<IAuthServices, AuthServices>();
            var navigation = context.Services.GetRequiredService<BunitNavigationManager>();

            context.Render<Authorize>();

            // Only the start of the state is matched. It begins with the app code and "-0000-",
            // and the rest varies per call.
            Assert.Matches(@"^http://platform/login\?app=GURU&returnUrl=http://chat/security/sso&state=GURU-0000-", navigation.Uri);
        }

        /// <summary>
        /// A minimal page whose text shows whether SecureRouteView rendered it or redirected
        /// instead.
        /// </summary>
        private class ProtectedPage : ComponentBase
        {
            protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, "Protected content");
        }

        [Fact]
        public async Task A_signed_out_visitor_sees_a_page_whose_path_is_open_but_is_sent_to_sign_in_from_one_whose_query_carries_a_pid()
        {
            await using var context = ChatFixture.CreateContext(_api);
            var navigation = context.Services.GetRequiredService<BunitNavigationManager>();
            string Visit(string uri)
            {
                navigation.NavigateTo(uri);
                return context.Render<SecureRouteView>(parameters => parameters.Add(view => view.RouteData, new RouteData(typeof(ProtectedPage), new Dictionary<string, object>()))).Markup;
            }

            // Both visits carry the same pid query, so only the path decides. /security/sso is
            // rendered, /Users is not.
            Assert.Contains("Protected content", Visit("/security/sso?pid=1"));
            Assert.DoesNotContain("Protected content", Visit("/Users?pid=1"));
            // The blocked visit must have been sent to the authorize page.
            Assert.Equal("/security/authorize", new Uri(navigation.Uri).AbsolutePath);
        }
    }
}
