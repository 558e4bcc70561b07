extern alias Chat;
using Bunit;
using Bunit.TestDoubles;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Security;
using Microsoft.Extensions.DependencyInjection;
using Pelvonor.Product.Guru.Tests.Api;

namespace Pelvonor.Product.Guru.Tests.Chat
{
    public class SignInTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public SignInTests(ApiFactory api)
        {
            _api = api;
        }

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
            for (var i = 0; i < 100 && !navigation.Uri.Contains("/ChatBots") && !navigation.Uri.Contains("/Errors/"); i++)
                await Task.Delay(100);
            return new Uri(navigation.Uri).AbsolutePath;
        }

        [Fact]
        public async Task The_seeded_admin_comes_back_from_the_platform_to_the_chat_bots_with_a_session_token()
        {
            Assert.Equal("/ChatBots", await ReturnFromPlatform(ApiFactory.Admin));
            Assert.NotEqual(Guid.Empty, Configurations.TokenId);
        }

        [Fact]
        public async Task An_e_mail_with_no_user_is_denied_access()
        {
            Assert.Equal("/Errors/AccessDenied", await ReturnFromPlatform("stranger@pelvonor.example"));
        }
    }
}
