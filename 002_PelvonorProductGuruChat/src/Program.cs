/*
 * Configures and starts the Chat as a Blazor Server app. It registers the framework and MudBlazor
 * services, an HttpClient, a SignalR hub connection, the API client services, auth services, and
 * the UI state services. It then serves static files, the Blazor hub, and the _Host page fallback.
 * Every service this file registers itself is scoped, so each browser circuit gets its own
 * instances. The API service classes reach the backend through ApiPetitionHandler, which takes its
 * tokens from ApiAuthServices.
 */
using Microsoft.AspNetCore.Components.Server.Circuits;
using Pelvonor.Product.Guru.Chat.Global;
using Microsoft.AspNetCore.SignalR.Client;
using MudBlazor.Services;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.SignalR;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Pelvonor.Product.Guru.Chat.StateServices.Notifications;
using Pelvonor.Product.Guru.Chat.StateServices.Prompting;
using Pelvonor.Product.Guru.Chat.StateServices.Prompting.Prompts;
using Pelvonor.Product.Guru.Chat.StateServices.Users;

var builder = WebApplication.CreateBuilder(args);
// Makes static web assets from referenced projects and packages available even outside the
// Development environment.
builder.WebHost.UseStaticWebAssets();

#region Blazor Server
builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AddMudServices();
// The client is created with no base address, so callers build absolute URLs from the ApiUrl
// setting.
builder.Services.AddScoped(_ => new HttpClient());
#endregion

#region SignalR (one hub connection per circuit)
// Each circuit gets its own hub connection to the HubUrl setting; it is built here but not
// started, and WithAutomaticReconnect retries after a dropped connection with its default delays.
builder.Services.AddScoped(sp => new HubConnectionBuilder()
    .WithUrl(sp.GetRequiredService<IConfiguration>()["HubUrl"])
    .WithAutomaticReconnect()
    .Build());
builder.Services.AddScoped<HubConnectionContainer>();
#endregion

#region Backend services called in process
builder.Services.AddScoped<IAuthServices, AuthServices>();
#endregion

#region Api services
builder.Services.AddScoped<IApiAuthServices, ApiAuthServices>();
builder.Services.AddScoped<IApiPetitionHandler, ApiPetitionHandler>();
builder.Services.AddScoped<IBotApiServices, BotApiServices>();
builder.Services.AddScoped<IBotAclApiServices, BotAclApiServices>();
builder.Services.AddScoped<IBuiltDocumentApiServices, BuiltDocumentApiServices>();
builder.Services.AddScoped<IUserApiServices, UserApiServices>();
builder.Services.AddScoped<IChatMsgBookmarkApiServices, ChatMsgBookmarkApiServices>();
builder.Services.AddScoped<IChatMsgFeedbackApiServices, ChatMsgFeedbackApiServices>();
builder.Services.AddScoped<IChatMsgPromptTemplateApiServices, ChatMsgPromptTemplateApiServices>();
builder.Services.AddScoped<IExcelDataDescriptorApiServices, ExcelDataDescriptorApiServices>();
builder.Services.AddScoped<IKnowledgeApiServices, KnowledgeApiServices>();
builder.Services.AddScoped<INotificationsApiServices, NotificationsApiServices>();
builder.Services.AddScoped<IPartialPromptApiServices, PartialPromptApiServices>();
builder.Services.AddScoped<IPluginApiServices, PluginApiServices>();
builder.Services.AddScoped<IPromptEngineeringApiServices, PromptEngineeringApiServices>();
builder.Services.AddScoped<IPromptService, PromptService>();
builder.Services.AddScoped<ITenantAclApiServices, TenantAclApiServices>();
builder.Services.AddScoped<ITenantApiServices, TenantApiServices>();
builder.Services.AddScoped<ITrendingServices, TrendingServices>();
#endregion

#region Auth
// The same CircuitState instance is exposed as the CircuitHandler, so the inbound handler Blazor
// calls sets CircuitState.Current to the instance this circuit injects; separate registrations
// would create two instances.
builder.Services.AddScoped<CircuitState>();
builder.Services.AddScoped<CircuitHandler>(sp => sp.GetRequiredService<CircuitState>());
builder.Services.AddScoped<AuthStateServices>();
builder.Services.AddScoped<Authenticate>();
builder.Services.AddScoped<ClaimsChecker>();
#endregion

#region State services (one instance per circuit)
// Open generic registrations give each closed type, such as
// GenericStateService<List<PartialPrompt>>, one instance per circuit, shared by every component
// that injects that type.
builder.Services.AddScoped(typeof(GenericStateService<>));
builder.Services.AddScoped(typeof(SpinnerStateServices<>));
builder.Services.AddScoped(typeof(ModalStateService<>));
builder.Services.AddScoped(typeof(ExternalConversationState<>));
builder.Services.AddScoped(typeof(KnowledgeBaseAdvanceViewStateService<>));
builder.Services.AddScoped(typeof(KnowledgeSourceAnonymizerStateService<>));
builder.Services.AddScoped<ContactBotStateServices>();
builder.Services.AddScoped<ContactGroupsStateServices>();
builder.Services.AddScoped<ChatMessagesStateService>();
builder.Services.AddScoped<KnowledgeBaseStateService>();
builder.Services.AddScoped<PlaygroundStateService>();
builder.Services.AddScoped<BotAclStateServices>();
builder.Services.AddScoped<ChangePromptInputStateServices>();
builder.Services.AddScoped<PromptTemplateStateServices>();
builder.Services.AddScoped<ModalTablePromptTemplatesStateServices>();
builder.Services.AddScoped<SelectedTenantStateServices>();
builder.Services.AddScoped<BotPromptEngineeringViewStateService>();
builder.Services.AddScoped<RightBarOpenCloseBtnStateServices>();
builder.Services.AddScoped<UserListStateServices>();
builder.Services.AddScoped<SavedMessagesListStateServices>();
builder.Services.AddScoped<NotificationsStateServices>();
builder.Services.AddScoped<SystemPromptStateService>();
builder.Services.AddScoped<MasterPromptStateService>();
builder.Services.AddScoped<EditUserModalStateService>();
builder.Services.AddScoped<ImportUserModalStateService>();
builder.Services.AddScoped<UserManagementTableState>();
builder.Services.AddScoped<NotificationTableManagementState>();
#endregion

var app = builder.Build();

app.UseStaticFiles();

app.MapBlazorHub();
// Any path that matches nothing else renders /_Host, so the Blazor router handles the app's own
// routes.
app.MapFallbackToPage("/_Host");

app.Run();
