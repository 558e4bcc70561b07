/*
 * Builds and starts the web API. Storage, search, queue, text-reading and Excel services are
 * registered as singletons, and the application services as scoped. Because the application
 * services are scoped, code that runs outside a request opens its own scope to reach them: the
 * token lifetime check, the maintenance worker and the queue consumers. Before app.Run starts
 * serving, startup fills the document store's folder from SeedData, ensures the users' import
 * layout blob exists, sets the SQL data source and registers the queue consumers.
 */
using System.Text;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using LORVELOR.Guru.Framework.Base.Office.Excel;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.IdentityModel.Tokens;
using Pelvonor.Product.Guru.Api.Controllers;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Api.Workers;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Application.Hubs;
using Pelvonor.Product.Guru.Application.Integrations;
using Pelvonor.Product.Guru.Application.Layouts;
using Pelvonor.Product.Guru.Application.OCRServices;
using Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;
using Pelvonor.Product.Guru.Application.Plugins;
using Pelvonor.Product.Guru.Application.Reports;
using Pelvonor.Product.Guru.Application.SemanticKernel;
using Pelvonor.Product.Guru.Application.SignalR;
using SqlServer.StandIn;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

// The framework replacement (stubs/LORVELOR.Guru.Framework.Base): store, index, files, queues, PDF text, Excel.
services.AddSingleton(typeof(ICosmosDbService<>), typeof(CosmosDbService<>));
// These are open generic registrations. Each closed type, such as ISearchService<DataIndex> used
// by the delete-file consumer, gets one instance shared by every request and background scope.
services.AddSingleton(typeof(ISearchService<>), typeof(SearchService<>));
services.AddSingleton<IBlobService, BlobService>();
services.AddSingleton<IQueueService, QueueService>();
services.AddSingleton<IDocumentIntelligenceServices, DocumentIntelligenceServices>();
services.AddSingleton<IPiiEntityRecognitionServices, PiiEntityRecognitionServices>();
services.AddSingleton<IExcelServices, ExcelServices>();

// The application services.
services.AddScoped<IAuthServices, AuthServices>();
// Scoped means one instance per HTTP request, or per scope that background code creates for
// itself.
services.AddScoped<IBotAclServices, BotAclServices>();
services.AddScoped<IBotServices, BotServices>();
services.AddScoped<IBuiltDocumentServices, BuiltDocumentServices>();
services.AddScoped<IChatMsgFeedbackServices, ChatMsgFeedbackServices>();
services.AddScoped<IChatMsgPromptTemplateServices, ChatMsgPromptTemplateServices>();
services.AddScoped<IChatMsgServices, ChatMsgServices>();
services.AddScoped<IContactServices, ContactServices>();
services.AddScoped<IExcelDataDescriptorServices, ExcelDataDescriptorServices>();
services.AddScoped<IFileUploadChunkServices, FileUploadChunkServices>();
services.AddScoped<IFileUploadServices, FileUploadServices>();
services.AddScoped<IGeneralReportsService, GeneralReportsService>();
services.AddScoped<IIntegrationServices, IntegrationsServices>();
services.AddScoped<IJwtTokenServices, JwtTokenServices>();
services.AddScoped<ILayoutTemplateServices, LayoutTemplateServices>();
services.AddScoped<INotificationServices, NotificationServices>();
services.AddScoped<IOcrProcessDocuments, OcrProcessDocuments>();
services.AddScoped<ICsDocumentServices, CsDocumentServices>();
services.AddScoped<ICsvDocumentServices, CsvDocumentServices>();
services.AddScoped<IPdfDocumentServices, PdfDocumentServices>();
services.AddScoped<IPowerPointDocumentServices, PowerPointDocumentServices>();
services.AddScoped<ITextDocumentServices, TextDocumentServices>();
services.AddScoped<IWordDocumentServices, WordDocumentServices>();
services.AddScoped<IXlsxDocumentServices, XlsxDocumentServices>();
services.AddScoped<XlsxSqlPlugin>();
services.AddScoped<IOpenAiMultiConnectionServices, OpenAiMultiConnectionServices>();
services.AddScoped<IPartialPromptServices, PartialPromptServices>();
services.AddScoped<IProcessLayoutServices, ProcessLayoutServices>();
services.AddScoped<IPromptDataServices, PromptDataServices>();
services.AddScoped<IPromptEngineeringServices, PromptEngineeringServices>();
services.AddScoped<IPromptServices, PromptServices>();
services.AddScoped<ISemanticServices, SemanticServices>();
services.AddScoped<ISendEmailService, SendEmailService>();
services.AddScoped<ISignalRClientServices, SignalRClientServices>();
services.AddScoped<ITenantACLServices, TenantACLServices>();
services.AddScoped<ITenantServices, TenantServices>();
services.AddScoped<IUserServices, UserServices>();

// SignalR: the ChatHub, and the client connection to it that the services push through (they start it when they need it).
services.AddSignalR();
// A single HubConnection is shared by the whole process and is built here but not started.
// Automatic reconnect only re-establishes it after a drop once it has been started.
services.AddSingleton(sp => new HubConnectionBuilder()
    .WithUrl(sp.GetRequiredService<IConfiguration>()["SignalR:HubUrl"])
    .WithAutomaticReconnect()
    .Build());

// The login platform, which tells whose a pid is.
services.AddHttpClient(AuthController.LoginPlatformClient, (sp, client) =>
    client.BaseAddress = new Uri(sp.GetRequiredService<IConfiguration>()["LoginPlatform:Url"]));

// JWT bearer; a token's lifetime is its session's (IJwtTokenServices.ValidateTokenLifetime).
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
// The options are named after the bearer scheme, so these settings reach the handler registered
// above. IConfiguration and IServiceScopeFactory come from the root provider when the options are
// first built.
services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
    .Configure<IConfiguration, IServiceScopeFactory>((options, configuration, scopes) =>
    {
        // Makes the bearer handler validate through the SecurityTokenValidators collection
        // (JwtSecurityTokenHandler) instead of the default TokenHandlers.
        options.UseSecurityTokenValidators = true;
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidIssuer = configuration["Jwt:Issuer"],
            ValidAudience = configuration["Jwt:Audience"],
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"])),
            LifetimeValidator = (notBefore, expires, token, parameters) =>
            {
                // The validator is synchronous and the options live for the whole process. So each
                // check opens a short-lived scope to get the scoped IJwtTokenServices and blocks
                // on its asynchronous result.
                using var scope = scopes.CreateScope();
                return scope.ServiceProvider.GetRequiredService<IJwtTokenServices>()
                    .ValidateTokenLifetime(notBefore, expires, token, parameters).GetAwaiter().GetResult();
            }
        };
    });
// [Authorize] without a named policy uses this policy, which needs an authenticated user. It
// refuses an anonymous conversation token unless the endpoint carries
// AllowAnonymousTokenAttribute. When the resource is not an HttpContext, the lookup yields null,
// so such a token is refused.
services.AddAuthorization(options => options.DefaultPolicy = new AuthorizationPolicyBuilder()
    .RequireAuthenticatedUser()
    .RequireAssertion(context => !context.User.IsAnonymousToken()
        || (context.Resource as HttpContext)?.GetEndpoint()?.Metadata.GetMetadata<AllowAnonymousTokenAttribute>() != null)
    .Build());
// This is an extra handler, so it runs in every authorization check alongside the requirement
// handlers and can mark all pending requirements met for a SuperAdmin.
services.AddSingleton<IAuthorizationHandler, SuperAdminAuthorizationHandler>();

// A null naming policy keeps C# property names in JSON, e.g. FileId stays FileId rather than
// fileId.
services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);
services.AddHostedService<MaintenanceWorker>();

var app = builder.Build();

// Seed data shipped with the API: SeedData/<Container>.json goes into the document store's folder when that container has no file yet.
var contentRoot = app.Environment.ContentRootPath;
// A relative setting is resolved under the content root. An absolute one replaces the content
// root, because Path.Combine keeps only the rooted part.
var dataFolder = Path.Combine(contentRoot, app.Configuration["CosmosDb:DataFolder"] ?? "App_Data/cosmos");
Directory.CreateDirectory(dataFolder);
// If the SeedData folder is missing, GetFiles throws and startup stops.
foreach (var seed in Directory.GetFiles(Path.Combine(contentRoot, "SeedData"), "*.json"))
{
    var target = Path.Combine(dataFolder, Path.GetFileName(seed));
    // Existing files are never overwritten, so data written by earlier runs survives a restart and
    // only containers without a file are seeded.
    if (!File.Exists(target))
        File.Copy(seed, target);
}

// The users' import layout that LayoutTemplateServices.GetUserLayout reads: the header row of ImportUser's [Excel] column names.
var blobs = app.Services.GetRequiredService<IBlobService>();
// This is checked on every start, and the blob is uploaded only when absent. An existing layout,
// edited or not, is kept as it is.
if (!blobs.Exists(app.Configuration["Blob:Container"], "imports/layouts/users/Layout_Users.xlsx"))
    await blobs.Upload(app.Configuration["Blob:Container"], "imports/layouts/users/Layout_Users.xlsx",
        new Pelvonor.Product.Guru.Infrastructure.ExcelManager.ExcelManager().GenerateExcel(new List<Pelvonor.Product.Guru.Domain.Layouts.ImportUser>()));

// The static DataSource is set before requests are served, and a relative SqlServer:DataSource is
// resolved under the content root.
SqlServerStandIn.DataSource = Path.Combine(contentRoot, app.Configuration["SqlServer:DataSource"] ?? "App_Data/plugins.db");
// Registration needs the built app, because each consumer creates its scopes from app.Services and
// reads Slot from app.Configuration.
QueueConsumers.Register(app);

// Authentication must come before authorization so the policy sees the caller's claims.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
// The hub route comes from SignalR:HubPath and bypasses the default policy, so clients connect
// without a token.
app.MapHub<ChatHub>(app.Configuration["SignalR:HubPath"]).AllowAnonymous();

app.Run();

public partial class Program
{
}
