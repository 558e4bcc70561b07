extern alias Chat;
using Bunit;
using Bunit.TestDoubles;
using Chat::Pelvonor.Product.Guru.Chat.ApiServices;
using Chat::Pelvonor.Product.Guru.Chat.Auth;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Security;
using Chat::Pelvonor.Product.Guru.Chat.SignalR;
using Chat::Pelvonor.Product.Guru.Chat.StateServices;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Base;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Prompting;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Prompting.Prompts;
using Microsoft.AspNetCore.SignalR.Client;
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
            // These are static and live across tests in the process. Clearing them keeps a token
            // from an earlier test from leaking in.
            Configurations.JwtToken = null;
            Configurations.Pid = null;
            var context = new BunitContext();
            // Loose mode lets JS calls with no setup return defaults instead of throwing.
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            // ApiUrl matches the base address of the factory's client, so the Chat's relative API
            // calls reach the test server.
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["ApiUrl"] = "http://localhost" }).Build());
            // This HttpClient is wired to the in-memory test server; no network is used.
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
            // Registered after the one in CreateContext, so this configuration wins when
            // IConfiguration is resolved, and it adds GuruVisionUrl.
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                { ["ApiUrl"] = "http://localhost", ["GuruVisionUrl"] = "http://vision/vision?id=instantId" }).Build());
            context.Services.AddMudServices();
            // Open generic, so any GenericStateService<T> a screen injects resolves.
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
            // Rendering Sso builds the service provider, so every registration must come before
            // this call.
            await SignInAsAdmin(context, api);
            return context;
        }

        /// <summary>The services of the Chat's Program.cs that its chat, saved-message and document screens inject (the hub connection
        /// not started), signed in as the admin through /security/sso.</summary>
        public static async Task<BunitContext> SignedInScreens(ApiFactory api)
        {
            var context = CreateContext(api);
            context.Services.AddMudServices();
            // The connection is built but never started, so the screens can inject it without a
            // live hub.
            context.Services.AddScoped(_ => new HubConnectionBuilder().WithUrl("http://localhost/chathub").Build());
            context.Services.AddScoped<HubConnectionContainer>();
            context.Services.AddScoped<IBotApiServices, BotApiServices>();
            context.Services.AddScoped<IBotAclApiServices, BotAclApiServices>();
            context.Services.AddScoped<IBuiltDocumentApiServices, BuiltDocumentApiServices>();
            context.Services.AddScoped<IChatMsgBookmarkApiServices, ChatMsgBookmarkApiServices>();
            context.Services.AddScoped<IChatMsgFeedbackApiServices, ChatMsgFeedbackApiServices>();
            context.Services.AddScoped<IChatMsgPromptTemplateApiServices, ChatMsgPromptTemplateApiServices>();
            context.Services.AddScoped<IExcelDataDescriptorApiServices, ExcelDataDescriptorApiServices>();
            context.Services.AddScoped<IKnowledgeApiServices, KnowledgeApiServices>();
            context.Services.AddScoped<IPromptService, PromptService>();
            context.Services.AddScoped<ITenantAclApiServices, TenantAclApiServices>();
            context.Services.AddScoped<ITenantApiServices, TenantApiServices>();
            context.Services.AddScoped(typeof(GenericStateService<>));
            context.Services.AddScoped(typeof(ModalStateService<>));
            context.Services.AddScoped(typeof(ExternalConversationState<>));
            context.Services.AddScoped(typeof(KnowledgeBaseAdvanceViewStateService<>));
            context.Services.AddScoped(typeof(KnowledgeSourceAnonymizerStateService<>));
            context.Services.AddScoped<ContactBotStateServices>();
            context.Services.AddScoped<ContactGroupsStateServices>();
            context.Services.AddScoped<ChatMessagesStateService>();
            context.Services.AddScoped<KnowledgeBaseStateService>();
            context.Services.AddScoped<PlaygroundStateService>();
            context.Services.AddScoped<ChangePromptInputStateServices>();
            context.Services.AddScoped<SelectedTenantStateServices>();
            context.Services.AddScoped<BotPromptEngineeringViewStateService>();
            context.Services.AddScoped<RightBarOpenCloseBtnStateServices>();
            context.Services.AddScoped<SavedMessagesListStateServices>();
            context.Services.AddScoped<PromptTemplateStateServices>();
            context.Services.AddScoped<ModalTablePromptTemplatesStateServices>();
            await SignInAsAdmin(context, api);
            return context;
        }

        /// <summary>Signs the context in as the admin through /security/sso and waits until it lands on /ChatBots.</summary>
        public static async Task SignInAsAdmin(BunitContext context, ApiFactory api)
        {
            var navigation = context.Services.GetRequiredService<BunitNavigationManager>();
            // The pid comes from a platform sign-in of the admin, and Sso trades it for the Chat's
            // session.
            navigation.NavigateTo($"/security/sso?pid={await api.SignInAtPlatform(ApiFactory.Admin)}");
            context.Render<Sso>();
            // Waits up to 100 × 100 ms, about 10 s. It does not fail on timeout, so a sign-in that
            // never lands shows up later in the test.
            for (var i = 0; i < 100 && !navigation.Uri.Contains("/ChatBots"); i++)
                await Task.Delay(100);
        }
    }
}
