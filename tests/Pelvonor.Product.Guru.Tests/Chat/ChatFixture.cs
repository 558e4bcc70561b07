extern alias Chat;
using Bunit;
using Bunit.TestDoubles;
using Chat::Pelvonor.Product.Guru.Chat.ApiServices;
using Chat::Pelvonor.Product.Guru.Chat.Auth;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Security;
using Chat::Pelvonor.Product.Guru.Chat.StateServices;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Base;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Prompting;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Prompting.Prompts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Tests.Api;

namespace Pelvonor.Product.Guru.Tests.Chat
{
    /// <summary>A bUnit context whose Chat services talk to the API host over its test server, as the Chat's Program.cs joins them.</summary>
    public static class ChatFixture
    {
        public static BunitContext CreateContext(ApiFactory api)
        {
            Configurations.JwtToken = null;
            Configurations.Pid = null;
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["ApiUrl"] = "http://localhost" }).Build());
            context.Services.AddSingleton(api.CreateClient());
            context.Services.AddScoped<IApiAuthServices, ApiAuthServices>();
            context.Services.AddScoped<IApiPetitionHandler, ApiPetitionHandler>();
            context.Services.AddScoped<IUserApiServices, UserApiServices>();
            context.Services.AddScoped<AuthStateServices>();
            context.Services.AddScoped<Authenticate>();
            context.Services.AddScoped<ClaimsChecker>();
            context.Services.AddScoped<GenericStateService<List<TenantACL>>>();
            return context;
        }

        /// <summary>The Chat's services as its Program.cs registers them for the bot screens, signed in as the admin through /security/sso.</summary>
        public static async Task<BunitContext> SignedInChat(ApiFactory api)
        {
            var context = CreateContext(api);
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                { ["ApiUrl"] = "http://localhost", ["GuruVisionUrl"] = "http://vision/vision?id=instantId" }).Build());
            context.Services.AddMudServices();
            context.Services.AddScoped(typeof(GenericStateService<>));
            context.Services.AddScoped(typeof(ExternalConversationState<>));
            context.Services.AddScoped(typeof(ModalStateService<>));
            context.Services.AddScoped<IBotApiServices, BotApiServices>();
            context.Services.AddScoped<IPartialPromptApiServices, PartialPromptApiServices>();
            context.Services.AddScoped<IPromptEngineeringApiServices, PromptEngineeringApiServices>();
            context.Services.AddScoped<IPromptService, PromptService>();
            context.Services.AddScoped<ContactBotStateServices>();
            context.Services.AddScoped<BotPromptEngineeringViewStateService>();
            context.Services.AddScoped<RightBarOpenCloseBtnStateServices>();
            context.Services.AddScoped<SystemPromptStateService>();
            context.Services.AddScoped<MasterPromptStateService>();
            var navigation = context.Services.GetRequiredService<BunitNavigationManager>();
            navigation.NavigateTo($"/security/sso?pid={await api.SignInAtPlatform(ApiFactory.Admin)}");
            context.Render<Sso>();
            for (var i = 0; i < 100 && !navigation.Uri.Contains("/ChatBots"); i++)
                await Task.Delay(100);
            return context;
        }
    }
}
