extern alias Chat;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Notifications.Modals;
using Microsoft.Extensions.DependencyInjection;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Tests.Api;
using Pelvonor.Product.Guru.Tests.Users;

namespace Pelvonor.Product.Guru.Tests.Notifications
{
    /// <summary>
    /// MailedApiFactory keeps the sent e-mails and uses queue names of its own.
    /// </summary>
    public class NotificationsJobTests : IClassFixture<MailedApiFactory>
    {
        private readonly MailedApiFactory _api;

        public NotificationsJobTests(MailedApiFactory api)
        {
            _api = api;
        }

        /// <summary>As the add modal sends it: the notification, and the template file's bytes as base64 (or none).</summary>
        private static async Task<Guid> Create(HttpClient client, string name, string subject, string body = null, string template = null)
        {
            var response = await client.PostAsJsonAsync("/api/notification/create", new
            {
                Notification = new { Name = name, Subject = subject, Description = name, Body = body, HasTemplateHtml = template != null },
                Content = template == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(template))
            });
            // The created notification's id is read from the "Bot" property of the response.
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Bot").GetProperty("Id").GetGuid();
        }

        /// <summary>
        /// First page, sorted by name ascending. Returns the total match count and the names on
        /// that page.
        /// </summary>
        private static async Task<(int Count, string[] Names)> Table(HttpClient client, string search, int pageSize = 10)
        {
            var page = await client.GetFromJsonAsync<JsonElement>($"/api/notification/getPaginated?Page=0&PageSize={pageSize}&SortLabel=Name&SortDirection=Ascending&SearchText={search}");
            return (page.GetProperty("Count").GetInt32(), page.GetProperty("Data").EnumerateArray().Select(row => row.GetProperty("Name").GetString()).ToArray());
        }

        [Fact]
        public async Task A_notification_with_an_html_template_is_listed_gives_its_template_back_and_is_deleted()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            const string html = "<html><body><h1>Welcome</h1></body></html>";

            var id = await Create(admin, "Job template", "Job subject", template: html);
            // Names in each test start with their own word, so searches on the shared factory see
            // only that test's rows.
            Assert.Equal(new[] { "Job template" }, (await Table(admin, "Job")).Names);

            var file = (await admin.GetFromJsonAsync<JsonElement>($"/api/notification/DownloadContent?notificationId={id}")).GetProperty("File").GetString();
            Assert.Equal(html, Encoding.UTF8.GetString(Convert.FromBase64String(file)));

            // Success is read with GetString, so the endpoint sends it as JSON text. GetString
            // throws on a JSON boolean.
            Assert.Equal("true", (await admin.GetFromJsonAsync<JsonElement>($"/api/notification/delete?notificationId={id}")).GetProperty("Success").GetString());
            Assert.Empty((await Table(admin, "Job")).Names);
        }

        [Fact]
        public async Task The_table_pages_the_callers_tenant_only_and_searches_subjects_of_notifications_without_body()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            await Create(admin, "Paged plain", "Paged hello", body: "Paged body");
            await Create(admin, "Paged template", "Paged welcome aboard", template: "<p>hi</p>");
            // Created through the service with a random TenantId. It matches the search, but it is
            // in another tenant and must not be listed.
            using (var scope = _api.Services.CreateScope())
                await scope.ServiceProvider.GetRequiredService<INotificationServices>().Create(
                    new Notification { Name = "Paged elsewhere", Subject = "Paged welcome aboard", TenantId = Guid.NewGuid() });

            // With a page size of 1, the count still totals both matches in this tenant, while
            // only the first by name comes back.
            var (count, names) = await Table(admin, "Paged", pageSize: 1);
            Assert.Equal(2, count);
            Assert.Equal(new[] { "Paged plain" }, names);
            // "aboard" is only in subjects. It matches the template notification, which has no
            // body, and leaves out the other tenant's.
            Assert.Equal(new[] { "Paged template" }, (await Table(admin, "aboard")).Names);
        }

        [Fact]
        public async Task Another_author_deletes_a_notification_and_is_kept_as_its_last_modifier()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var id = await Create(admin, "Shared notice", "Shared subject", body: "Shared body");
            // The notifier holds only the Notifications claim.
            await UsersJobTests.AddUser(admin, "notifier@notices.com", null, "Notifications");
            var notifier = await _api.SignedIn("notifier@notices.com");

            // The response is not checked. The effect is read back as the admin below.
            await notifier.GetAsync($"/api/notification/delete?notificationId={id}");

            // getById still returns a deleted notification, flagged as Deleted.
            var deleted = (await admin.GetFromJsonAsync<JsonElement>($"/api/notification/getById?notificationId={id}")).GetProperty("Data");
            Assert.True(deleted.GetProperty("Deleted").GetBoolean());
            Assert.Equal(ApiFactory.Admin, deleted.GetProperty("Author").GetString());
            Assert.Equal("notifier@notices.com", deleted.GetProperty("LastModifiedAuthor").GetString());
            Assert.Empty((await Table(admin, "Shared")).Names);
        }

        [Fact]
        public async Task A_user_created_by_an_import_gets_the_tenants_create_user_notification()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            await Create(admin, "Welcome mail", "Welcome to the tenant", template: "<p>Your account is ready</p>");

            await UsersJobTests.Import(_api, admin, "welcome.xlsx", new[] { "Rosa Vega", "rosa@welcome.com", "Sales", "Yes" });

            // WaitForEmail gives null after its timeout, hence the null-conditional read.
            var welcome = await _api.WaitForEmail(email => email.To == "rosa@welcome.com" && email.Subject == "Welcome to the tenant");
            Assert.Equal("<p>Your account is ready</p>", welcome?.Body);
        }

        [Fact]
        public async Task While_a_notification_is_being_added_the_add_button_submits_no_more_and_it_is_created_once()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var admin = await _api.SignedIn(ApiFactory.Admin);
            // Create requests wait until Release, keeping the modal in its adding state while it
            // is checked.
            var held = new UsersJobTests.HeldRequests("/api/notification/create");
            await using var chat = await UsersJobTests.AdminChat(_api, held);
            var modal = chat.Render<ModalAddNotification>();
            await modal.InvokeAsync(() => modal.Instance.Instance.Open());
            modal.Find("#notification-name").Change("Held notice");
            modal.Find("#notification-subject").Change("Held subject");

            var adding = modal.Find("form").SubmitAsync();
            modal.WaitForAssertion(() => Assert.Equal("Adding...", modal.Find(".btn-action-modal").TextContent));
            // A plain "button" type means another press while adding cannot submit the form again.
            Assert.Equal("button", modal.Find(".btn-action-modal").GetAttribute("type"));
            // Released only after the checks. Awaiting the submit then lets the single create
            // finish before the table is read.
            held.Release.SetResult();
            await adding;

            Assert.Equal(new[] { "Held notice" }, (await Table(admin, "Held")).Names);
        }
    }
}
