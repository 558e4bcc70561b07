using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Pelvonor.Product.Guru.Tests.Api;

namespace Pelvonor.Product.Guru.Tests.Integrations
{
    /// <summary>The API's reports (mailed through the e-mail stand-in) and its maintenance timer.</summary>
    public class BackgroundWorkTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public BackgroundWorkTests(ApiFactory api)
        {
            _api = api;
        }

        [Fact]
        public async Task The_reports_are_mailed_with_their_zip_attached()
        {
            // A new folder per run, so only this test's messages are read below.
            var mailFolder = Path.Combine(Path.GetTempPath(), "guru-tests", Guid.NewGuid().ToString("N"));
            await using var mail = new WebApplicationFactory<EmailService.StandIn.Program>().WithWebHostBuilder(b => b.UseSetting("Email:Folder", mailFolder));
            // Port 0 lets Kestrel pick a free port. The API reaches the mail service over real
            // HTTP at its configured host.
            mail.UseKestrel(0);
            mail.StartServer();
            // The host is given without the trailing slash the base address ends in.
            await using var api = _api.WithWebHostBuilder(b => b.UseSetting("Email:Sendgrid:Host", mail.ClientOptions.BaseAddress.ToString().TrimEnd('/')));
            var admin = await _api.SignedIn(ApiFactory.Admin);
            // The token comes from the shared factory, but the requests must reach the
            // reconfigured host. Only the Authorization header is carried over.
            admin = new HttpClient(api.Server.CreateHandler()) { BaseAddress = api.Server.BaseAddress, DefaultRequestHeaders = { Authorization = admin.DefaultRequestHeaders.Authorization } };

            (await admin.GetAsync("/api/reports/promptData")).EnsureSuccessStatusCode();
            (await admin.GetAsync("/api/reports/champHub")).EnsureSuccessStatusCode();

            // Each file in the folder is one mailed message as JSON, read once both report calls
            // have answered.
            var messages = Directory.GetFiles(mailFolder).Select(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement).ToList();
            // Subjects are sorted before comparing, because the order of files in the folder is
            // not fixed.
            Assert.Equal(new[] { "ChampHub Report", "Prompts Report" }, messages.Select(m => m.GetProperty("subject").GetString()).Order());
            Assert.All(messages, m => Assert.EndsWith(".zip", m.GetProperty("attachments")[0].GetProperty("filename").GetString()));
        }

        [Fact]
        public async Task A_report_the_mail_service_refuses_is_answered_as_a_failure()
        {
            await using var refusing = await ApiFactory.Refusing();
            // The refusing host's first URL becomes the mail host, so every send is refused.
            await using var api = _api.WithWebHostBuilder(b => b.UseSetting("Email:Sendgrid:Host", refusing.Urls.First()));
            var admin = await _api.SignedIn(ApiFactory.Admin);
            admin = new HttpClient(api.Server.CreateHandler()) { BaseAddress = api.Server.BaseAddress, DefaultRequestHeaders = { Authorization = admin.DefaultRequestHeaders.Authorization } };

            Assert.False((await admin.GetAsync("/api/reports/promptData")).IsSuccessStatusCode);
        }

        [Fact]
        public async Task The_maintenance_timer_takes_away_the_access_of_a_user_whose_limit_date_has_passed()
        {
            // 0.01 minutes is 0.6 seconds, so the timer fires several times within the polling
            // below.
            await using var api = _api.WithWebHostBuilder(b => b.UseSetting("Maintenance:PeriodMinutes", "0.01"));
            var admin = await _api.SignedIn(ApiFactory.Admin);
            admin = new HttpClient(api.Server.CreateHandler()) { BaseAddress = api.Server.BaseAddress, DefaultRequestHeaders = { Authorization = admin.DefaultRequestHeaders.Authorization } };
            var me = (await admin.GetFromJsonAsync<JsonElement>("/api/user/get")).GetProperty("Data");
            (await admin.PostAsJsonAsync("/api/user/create", new
            {
                Email = "temporary@pelvonor.example",
                Name = "Temporary",
                Claims = new[] { "Chat with Bots" },
                LimitDate = DateTime.UtcNow.AddDays(-1),
                CurrentTenantId = me.GetProperty("CurrentTenantId").GetGuid(),
                CurrentTenantName = me.GetProperty("CurrentTenantName").GetString(),
                CurrentCountry = me.GetProperty("CurrentCountry").GetString(),
                CurrentAccountCode = me.GetProperty("CurrentAccountCode").GetString()
            })).EnsureSuccessStatusCode();

            // Counts the claims the user holds in the caller's tenant.
            async Task<int> Claims(string email) => (await admin.GetFromJsonAsync<JsonElement>($"/api/tenantacl/GetClaims?email={email}")).GetProperty("Data").GetArrayLength();
            // Polls up to 50 times, 200 ms apart (ten seconds), until the expired user holds no
            // claims.
            for (var i = 0; i < 50 && await Claims("temporary@pelvonor.example") > 0; i++)
                await Task.Delay(200);

            Assert.Equal(0, await Claims("temporary@pelvonor.example"));
            // The admin keeps its claims, so the timer removed only the access whose limit date
            // had passed.
            Assert.True(await Claims(ApiFactory.Admin) > 0);
        }
    }
}
