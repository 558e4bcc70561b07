using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Pelvonor.Product.Guru.Api.Controllers;

namespace Pelvonor.Product.Guru.Tests.Api
{
    /// <summary>
    /// The API host over its own temporary data folders (seeded with the shipped admin), resolving pids through the
    /// login-platform stand-in held in memory; its SignalR client reaches the hub through the test server.
    /// </summary>
    public class ApiFactory : WebApplicationFactory<Program>
    {
        public const string Admin = "admin@pelvonor.example";

        private readonly WebApplicationFactory<LoginPlatform.StandIn.Program> _loginPlatform = new();
        /// <summary>
        /// A new Guid per factory gives each test class its own data folders. Dispose deletes them.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "guru-tests", Guid.NewGuid().ToString("N"));

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.ConfigureAppConfiguration((_, configuration) => configuration.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["CosmosDb:DataFolder"] = Path.Combine(_folder, "cosmos"),
                ["Search:DataFolder"] = Path.Combine(_folder, "search"),
                ["Storage:Default:Folder"] = Path.Combine(_folder, "blobs"),
                ["SqlServer:DataSource"] = Path.Combine(Path.GetTempPath(), "guru-tests", $"plugins-{Environment.ProcessId}.db"), // one file for every host of the run: the plug-in database is process-wide
                ["Slot"] = "-tests-" + Guid.NewGuid().ToString("N"),
            }));
            builder.ConfigureTestServices(services =>
            {
                services.AddHttpClient(AuthController.LoginPlatformClient).ConfigurePrimaryHttpMessageHandler(() => _loginPlatform.Server.CreateHandler());
                // The test server's handler carries plain HTTP requests, not WebSockets, so long
                // polling is the transport that reaches the hub.
                services.AddSingleton(_ => new HubConnectionBuilder()
                    .WithUrl(new Uri(Server.BaseAddress, "chathub"), options =>
                    {
                        options.Transports = HttpTransportType.LongPolling;
                        options.HttpMessageHandlerFactory = _ => Server.CreateHandler();
                    })
                    .Build());
            });
        }

        /// <summary>Types the e-mail into the platform's sign-in form and returns the pid it sends back.</summary>
        public async Task<string> SignInAtPlatform(string email)
        {
            // Redirects are not followed, so the Location header with the new pid can be read. The
            // host "chat" in the return URL is never contacted.
            var platform = _loginPlatform.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            var response = await platform.PostAsync("/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["returnUrl"] = "http://chat/security/sso" }));
            // The return URL has no '?', so the platform appends "?pid=<guid>" as the whole query.
            // The text after "pid=" is the pid.
            return response.Headers.Location!.Query.Split("pid=")[1];
        }

        /// <summary>The value under the key of a successful JSON answer.</summary>
        public static async Task<JsonElement> Read(Task<HttpResponseMessage> request, string key)
        {
            var response = await request;
            // A failed call throws here with its status code, before the body is read as JSON.
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty(key);
        }

        /// <summary>Uploads a file to the bot and waits until the queue consumer has read it (Status 1, no longer indexing).</summary>
        public static async Task<Guid> Uploaded(HttpClient admin, Guid bot, string name, string extension, byte[] content, bool live = false, object[] tags = null)
        {
            var id = (await Read(admin.PostAsJsonAsync("/api/knowledgebase/uploadfile", new
            {
                FileUpload = new { Author = "system", FileName = name, Extension = extension, Size = content.Length, ContactBotId = bot, Live = live, Tags = tags },
                Content = Convert.ToBase64String(content)
            }), "FileUpload")).GetProperty("Id").GetGuid();
            // Polls up to 300 times at 100 ms, about 30 s. If the file is never read, the id is
            // still returned and later assertions fail instead.
            for (var i = 0; i < 300; i++, await Task.Delay(100))
                if (await Read(admin.GetAsync($"/api/knowledgebase/get?fileUploadId={id}"), "Data") is var file && file.GetProperty("Status").GetInt32() == 1 && !file.GetProperty("Indexing").GetBoolean())
                    break;
            return id;
        }

        /// <summary>A server on a free port of this machine answering every request with 401 and an error body, as a service does for a bad key.</summary>
        public static async Task<WebApplication> Refusing()
        {
            var app = WebApplication.Create();
            // Port 0 lets the system pick a free port. After the start, Urls reports the port
            // actually bound, which callers read.
            app.Urls.Add("http://127.0.0.1:0");
            app.Run(context =>
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return context.Response.WriteAsJsonAsync(new { error = new { code = "401", message = "Access denied due to invalid subscription key." } });
            });
            // StartAsync returns once the server listens, unlike Run. The caller disposes the app.
            await app.StartAsync();
            return app;
        }

        /// <summary>
        /// No Authorization header: the token request needs only the pid.
        /// </summary>
        public Task<HttpResponseMessage> RequestToken(string pid) => CreateClient().GetAsync($"/api/auth/token?pid={pid}");

        /// <summary>A client carrying the API's token for the person the platform signed in.</summary>
        public async Task<HttpClient> SignedIn(string email)
        {
            var response = await RequestToken(await SignInAtPlatform(email));
            response.EnsureSuccessStatusCode();
            var token = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Token").GetString();
            var client = CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }

        /// <summary>A person signed in to a tenant of their own, which the super admin opens for them with the given claims.</summary>
        public async Task<(HttpClient Client, Guid TenantId)> SignedInToOtherTenant(string email, params string[] claims)
        {
            var admin = await SignedIn(Admin);
            // "T" plus 8 upper-case hex characters, e.g. "T3F9A0B12", new on every call, so
            // repeated calls don't collide on name or account code.
            var code = "T" + Guid.NewGuid().ToString("N")[..8].ToUpper();
            var tenantId = (await Read(admin.PostAsJsonAsync("/api/tenant/create", new { Name = code, AccountCode = code, Country = "co", Author = Admin }), "Data")).GetProperty("Id").GetGuid();
            await Read(admin.PostAsJsonAsync("/api/user/create", new { Email = email, Name = email.Split('@')[0], Claims = claims, CurrentTenantId = tenantId, CurrentTenantName = code, CurrentCountry = "co", CurrentAccountCode = code }), "User");
            // Signs in only after the user exists, so the token is for the new user, whose current
            // tenant is the one just created.
            return (await SignedIn(email), tenantId);
        }

        protected override void Dispose(bool disposing)
        {
            // The API host is disposed first. Only then are its platform client's handler and its
            // data folder taken away.
            base.Dispose(disposing);
            if (disposing)
            {
                _loginPlatform.Dispose();
                if (Directory.Exists(_folder))
                    Directory.Delete(_folder, true);
            }
        }
    }
}
