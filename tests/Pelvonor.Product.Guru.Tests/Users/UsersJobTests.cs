extern alias Chat;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.ApiServices;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Users.Components.Areas.UsersList;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Users.Components.Areas.UsersList.Search;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Modals;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Users.Modals;
using Chat::Pelvonor.Product.Guru.Chat.StateServices;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Base;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Notifications;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Users;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.Request;
using Pelvonor.Product.Guru.Tests.Api;
using Pelvonor.Product.Guru.Tests.Chat;

namespace Pelvonor.Product.Guru.Tests.Users
{
    /// <summary>The API host keeping the e-mails it sends, with queue names of its own (queue consumers are per process).</summary>
    public class MailedApiFactory : ApiFactory
    {
        /// <summary>
        /// Every e-mail the API sends. The queue is shared by all tests of a class, so lookups
        /// match on recipient or subject.
        /// </summary>
        public ConcurrentQueue<EmailMessageRequest> Emails { get; } = new();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            // Sources added later take precedence, so this Slot value wins over the base
            // configuration's. Each factory instance gets a new one.
            builder.ConfigureAppConfiguration((_, configuration) =>
                configuration.AddInMemoryCollection(new Dictionary<string, string> { ["Slot"] = "-" + Guid.NewGuid().ToString("N") }));
            // Test services are registered after the app's own, so this singleton replaces the
            // real sender.
            builder.ConfigureTestServices(services => services.AddSingleton<ISendEmailService>(new KeptEmails(Emails)));
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart, and returns null if nothing matched in that time.
        /// </summary>
        public async Task<EmailMessageRequest> WaitForEmail(Func<EmailMessageRequest, bool> match)
        {
            for (var i = 0; i < 100 && !Emails.Any(match); i++)
                await Task.Delay(100);
            return Emails.FirstOrDefault(match);
        }

        private class KeptEmails(ConcurrentQueue<EmailMessageRequest> emails) : ISendEmailService
        {
            public Task<string> SendEmailAsync(EmailMessageRequest request)
            {
                emails.Enqueue(request);
                // Every request is kept and answered as accepted.
                return Task.FromResult("Accepted");
            }

            /// <summary>
            /// Mails with attachments are not kept.
            /// </summary>
            public Task<string> SentEmailWithAttachment(EmailMessageData emailMessageData, byte[] file, string name, bool useSendgrid = true) => Task.FromResult("");
        }
    }

    public class UsersJobTests : IClassFixture<MailedApiFactory>
    {
        private readonly MailedApiFactory _api;

        public UsersJobTests(MailedApiFactory api)
        {
            _api = api;
        }

        /// <summary>Fills the layout the API hands out (columns User Name, Email Address, Bot Name, Chat with bots, …) and uploads it; returns the result e-mail.</summary>
        public static async Task<EmailMessageRequest> Import(MailedApiFactory api, HttpClient client, string name, params string[][] rows)
        {
            // The layout comes from the API, so the cells below follow its column order.
            var layout = (await client.GetFromJsonAsync<JsonElement>("/api/layoutProcess/DownloadUserLayout")).GetProperty("File").GetString();
            using var workbook = new XLWorkbook(new MemoryStream(Convert.FromBase64String(layout)));
            // Row 1 holds the headers, so data starts at row 2. ClosedXML cells are 1-based.
            for (var row = 0; row < rows.Length; row++)
                for (var column = 0; column < rows[row].Length; column++)
                    workbook.Worksheet(1).Cell(row + 2, column + 1).Value = rows[row][column];
            using var file = new MemoryStream();
            workbook.SaveAs(file);
            var response = await client.PostAsJsonAsync("/api/layoutProcess/UploadLayout", new
            {
                Layout = new { Name = name, Extension = "xlsx", Size = file.Length, LayoutType = "Users" },
                Content = Convert.ToBase64String(file.ToArray())
            });
            // The upload is only accepted here. The import runs through the queue and reports by
            // e-mail.
            Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Success").GetBoolean());
            // The file name in parentheses picks this import's result mail from the others.
            return await api.WaitForEmail(email => email.Subject == "Layouts | Import users" && email.Body.Contains($"({name})"));
        }

        /// <summary>
        /// Creates the user in the admin's current tenant with the given claims and returns that
        /// tenant's id.
        /// </summary>
        public static async Task<Guid> AddUser(HttpClient admin, string email, DateTime? limitDate, params string[] claims)
        {
            // Tenant name, country and account code are copied from the admin's current tenant.
            var me = (await admin.GetFromJsonAsync<JsonElement>("/api/user/get")).GetProperty("Data");
            var tenantId = me.GetProperty("CurrentTenantId").GetGuid();
            (await admin.PostAsJsonAsync("/api/user/create", new
            {
                Email = email,
                Name = email.Split('@')[0],
                Claims = claims,
                LimitDate = limitDate,
                CurrentTenantId = tenantId,
                CurrentTenantName = me.GetProperty("CurrentTenantName").GetString(),
                CurrentCountry = me.GetProperty("CurrentCountry").GetString(),
                CurrentAccountCode = me.GetProperty("CurrentAccountCode").GetString()
            })).EnsureSuccessStatusCode();
            return tenantId;
        }

        /// <summary>
        /// Maps each listed e-mail to its claims, for up to 50 matches. ToDictionary throws if an
        /// e-mail appears twice.
        /// </summary>
        private static async Task<Dictionary<string, string[]>> Rows(HttpClient admin, string search)
        {
            var page = await admin.GetFromJsonAsync<JsonElement>($"/api/user/getPaginated?Page=0&PageSize=50&SearchText={search}");
            return page.GetProperty("Data").EnumerateArray().ToDictionary(
                row => row.GetProperty("Email").GetString(),
                row => row.GetProperty("Claims").EnumerateArray().Select(claim => claim.GetString()).ToArray());
        }

        [Fact]
        public async Task Two_users_filled_into_the_downloaded_layout_are_imported_through_the_queue()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);

            // Beyond the fourth column, Ana has the eighth cell set and Luis the fifth. The claims
            // expected below follow those positions.
            var result = await Import(_api, admin, "two.xlsx",
                new[] { "Ana Ruiz", "ana@two.com", "Sales", "Yes", "", "", "", "Yes" },
                new[] { "Luis Gomez", "luis@two.com", "Sales", "sí", "Yes" });

            Assert.Contains("completed successfully", result.Body);
            // The result mail goes to whoever uploaded the layout.
            Assert.Equal(ApiFactory.Admin, result.To);
            var rows = await Rows(admin, "@two.com");
            Assert.Equal(new[] { "Chat with Bots", "List Users" }, rows["ana@two.com"]);
            Assert.Equal(new[] { "Chat with Bots", "Create Bots" }, rows["luis@two.com"]);
        }

        [Fact]
        public async Task A_bad_row_is_left_out_and_a_row_without_email_fails_the_import()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);

            // A row with an invalid e-mail is skipped and the import still succeeds. A row with an
            // empty e-mail fails the whole import.
            var skipped = await Import(_api, admin, "bad.xlsx",
                new[] { "Bad Row", "not-an-email", "Sales", "Yes" },
                new[] { "Eva Diaz", "eva@bad.com", "Sales", "Yes" });
            var failed = await Import(_api, admin, "empty.xlsx", new[] { "No Mail", "", "Sales", "Yes" });

            Assert.Contains("completed successfully", skipped.Body);
            Assert.Equal(new[] { "eva@bad.com" }, (await Rows(admin, "@bad.com")).Keys);
            Assert.Empty(await Rows(admin, "not-an-email"));
            Assert.Contains("encountered an error", failed.Body);
        }

        [Fact]
        public async Task Claims_left_out_on_edit_are_removed_and_the_users_sessions_in_the_tenant_close()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var tenantId = await AddUser(admin, "edited@claims.com", null, "Chat with Bots", "List Users");
            // Signed in before the edit, so there is a session for the claim change to close.
            var edited = await _api.SignedIn("edited@claims.com");

            (await admin.PostAsJsonAsync("/api/user/UpdateClaims", new
            {
                User = new { Email = "edited@claims.com", Claims = new[] { "Chat with Bots", "Build Documents" } },
                TenantId = tenantId
            })).EnsureSuccessStatusCode();

            var claims = (await admin.GetFromJsonAsync<JsonElement>("/api/tenantacl/GetClaims?email=edited@claims.com")).GetProperty("Data");
            Assert.Equal(new[] { "Chat with Bots", "Build Documents" }, claims.EnumerateArray().Select(claim => claim.GetString()));
            Assert.Equal(HttpStatusCode.Unauthorized, (await edited.GetAsync("/api/user/get")).StatusCode);
        }

        [Fact]
        public async Task A_user_whose_limit_date_has_passed_leaves_the_tenant_and_one_whose_has_not_stays()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            await AddUser(admin, "expired@limit.com", DateTime.UtcNow.AddDays(-1), "Chat with Bots");
            await AddUser(admin, "current@limit.com", DateTime.UtcNow.AddDays(5), "Chat with Bots");

            // The cleanup is run directly instead of waiting for the maintenance timer.
            using (var scope = _api.Services.CreateScope())
                await scope.ServiceProvider.GetRequiredService<IUserServices>().DeleteInactiveUsers();

            Assert.Equal(new[] { "current@limit.com" }, (await Rows(admin, "@limit.com")).Keys);
            // The expired user can no longer get a token after signing in at the platform.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.RequestToken(await _api.SignInAtPlatform("expired@limit.com"))).StatusCode);
        }

        /// <summary>Adds the user to a tenant of its own (only its access rows, the tenant itself is not needed).</summary>
        private static async Task<Guid> AddUserToAnotherTenant(HttpClient admin, string email, DateTime? limitDate)
        {
            // A random id. Only the access rows refer to it.
            var tenantId = Guid.NewGuid();
            (await admin.PostAsJsonAsync("/api/user/create", new
            {
                Email = email, Name = email.Split('@')[0], Claims = new[] { "Chat with Bots" }, LimitDate = limitDate,
                CurrentTenantId = tenantId, CurrentTenantName = "Other", CurrentCountry = "co", CurrentAccountCode = "OTHER1"
            })).EnsureSuccessStatusCode();
            return tenantId;
        }

        [Fact]
        public async Task A_user_whose_limit_date_has_passed_in_two_tenants_leaves_both()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            await AddUser(admin, "twice@expired.com", DateTime.UtcNow.AddDays(-1), "Chat with Bots");
            // Expired in both tenants, so the cleanup must remove the access rows in each.
            await AddUserToAnotherTenant(admin, "twice@expired.com", DateTime.UtcNow.AddDays(-1));

            using (var scope = _api.Services.CreateScope())
                await scope.ServiceProvider.GetRequiredService<IUserServices>().DeleteInactiveUsers();

            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.RequestToken(await _api.SignInAtPlatform("twice@expired.com"))).StatusCode);
        }

        [Fact]
        public async Task A_deleted_user_created_again_has_only_the_access_given_now()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var home = await AddUser(admin, "back@again.com", null, "Chat with Bots");
            await AddUserToAnotherTenant(admin, "back@again.com", null);
            using (var scope = _api.Services.CreateScope())
                await scope.ServiceProvider.GetRequiredService<IUserServices>().DeleteUsersBasedToken(); // never signed in: the user is deleted

            // Recreated in the home tenant only. Access from the other tenant must not come back.
            await AddUser(admin, "back@again.com", null, "Chat with Bots");

            var tenants = (await (await _api.SignedIn("back@again.com")).GetFromJsonAsync<JsonElement>("/api/tenantacl/Get")).GetProperty("Data");
            Assert.Equal(new[] { home }, tenants.EnumerateArray().Select(acl => acl.GetProperty("TenantId").GetGuid()));
        }

        [Fact]
        public async Task An_imported_address_whose_domain_ends_in_a_long_label_is_imported()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);

            // The top-level label here has four letters.
            await Import(_api, admin, "long.xlsx", new[] { "Nora Paz", "nora@long.info", "Sales", "Yes" });

            Assert.Equal(new[] { "nora@long.info" }, (await Rows(admin, "@long.info")).Keys);
        }

        [Fact]
        public async Task A_user_administrator_is_refused_the_members_of_another_tenant_and_the_super_admin_is_not()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var home = await AddUser(admin, "manager@rights.com", null, "Create Users", "List Users");
            // The second value is the id of the member's other tenant.
            var (_, other) = await _api.SignedInToOtherTenant("member@rights.com", "Chat with Bots");
            var manager = await _api.SignedIn("manager@rights.com");
            var memberAccess = $"/api/tenantacl/getByUserAndTenant?email=member@rights.com&tenantId={other}";
            // The access row's id is read as the admin, so the manager's getById probe targets a
            // real row.
            var memberAclId = (await ApiFactory.Read(admin.GetAsync(memberAccess), "Data"))[0].GetProperty("Id").GetGuid();

            // Reads, deletions and writes on another tenant's member must all be Forbidden to a
            // user administrator of the home tenant.
            foreach (var request in new Func<Task<HttpResponseMessage>>[]
            {
                () => manager.GetAsync($"/api/tenantacl/getbyTenantId?tenantId={other}"),
                () => manager.GetAsync($"/api/tenantacl/getById?tenantAclId={memberAclId}"),
                () => manager.GetAsync(memberAccess),
                () => manager.GetAsync($"/api/tenantacl/deleteByUser?email=member@rights.com&tenantId={other}"),
                () => manager.GetAsync($"/api/user/Delete?userEmail=member@rights.com&tenantId={other}"),
                () => manager.PostAsJsonAsync("/api/user/UpdateClaims", new { User = new { Email = "member@rights.com", Claims = new[] { "Create Users" } }, TenantId = other }),
                () => manager.PostAsJsonAsync("/api/user/create", new { Email = "member@rights.com", Name = "member", Claims = new[] { "Create Users" }, CurrentTenantId = other }),
            })
                Assert.Equal(HttpStatusCode.Forbidden, (await request()).StatusCode);

            // The member is still there with unchanged claims, so none of the refused calls took
            // effect.
            var member = Assert.Single((await ApiFactory.Read(admin.GetAsync($"/api/tenantacl/getbyTenantId?tenantId={other}"), "Data")).EnumerateArray());
            Assert.Equal(new[] { "Chat with Bots" }, member.GetProperty("Claims").EnumerateArray().Select(claim => claim.GetString()));
            // The manager can still read its own tenant, so the refusals above come from the
            // tenant and not from a lack of rights.
            Assert.Equal(HttpStatusCode.OK, (await manager.GetAsync($"/api/tenantacl/getByUserAndTenant?email=manager@rights.com&tenantId={home}")).StatusCode);
        }

        [Fact]
        public async Task Deleting_a_user_by_the_e_mail_in_other_letter_case_removes_them_and_closes_their_sessions()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var tenantId = await AddUser(admin, "casey@case.com", null, "Chat with Bots");
            var casey = await _api.SignedIn("casey@case.com");

            // The e-mail is given in other letter case than it was created with.
            Assert.True((await ApiFactory.Read(admin.GetAsync($"/api/user/Delete?userEmail=Casey@Case.com&tenantId={tenantId}"), "Data")).GetBoolean());

            Assert.Equal(HttpStatusCode.Unauthorized, (await casey.GetAsync("/api/user/get")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.RequestToken(await _api.SignInAtPlatform("casey@case.com"))).StatusCode);
        }

        /// <summary>Holds the Chat's requests to one API path until released, as a slow answer would.</summary>
        public class HeldRequests(string path) : DelegatingHandler
        {
            /// <summary>
            /// Completed once. After that every matching request passes, and SetResult throws if
            /// called again.
            /// </summary>
            public TaskCompletionSource Release { get; } = new();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Only the path is compared, ignoring letter case and the query.
                if (request.RequestUri!.AbsolutePath.Equals(path, StringComparison.OrdinalIgnoreCase))
                    await Release.Task;
                return await base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>The Chat's services as its Program.cs registers them for the users and notifications screens, signed in as the admin through /security/sso (the test sets its own circuit state first).</summary>
        public static async Task<BunitContext> AdminChat(ApiFactory api, params DelegatingHandler[] handlers)
        {
            var chat = ChatFixture.CreateContext(api);
            // The Chat's HttpClient runs through the given handlers into the in-memory API.
            chat.Services.AddSingleton(api.CreateDefaultClient(handlers));
            chat.Services.AddMudServices();
            chat.Services.AddScoped(typeof(GenericStateService<>));
            chat.Services.AddScoped(typeof(ModalStateService<>));
            chat.Services.AddScoped<ITenantAclApiServices, TenantAclApiServices>();
            chat.Services.AddScoped<INotificationsApiServices, NotificationsApiServices>();
            chat.Services.AddScoped<SelectedTenantStateServices>();
            chat.Services.AddScoped<UserListStateServices>();
            chat.Services.AddScoped<EditUserModalStateService>();
            chat.Services.AddScoped<ImportUserModalStateService>();
            chat.Services.AddScoped<UserManagementTableState>();
            chat.Services.AddScoped<NotificationsStateServices>();
            chat.Services.AddScoped<NotificationTableManagementState>();
            await ChatFixture.SignInAsAdmin(chat, api);
            // MudBlazor's select and other popovers need this provider rendered in the same
            // context.
            chat.Render<MudPopoverProvider>();
            return chat;
        }

        [Fact]
        public async Task The_users_list_shows_the_tenants_users_when_it_opens_and_drops_one_removed_while_searching()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var admin = await _api.SignedIn(ApiFactory.Admin);
            await AddUser(admin, "mara@listed.com", null, "Chat with Bots");
            await AddUser(admin, "marabel@listed.com", null, "Chat with Bots");
            await using var chat = await AdminChat(_api);
            // Names are lower-cased, so the comparison does not depend on how the list capitalizes
            // them.
            string[] Shown(IRenderedComponent<UsersList> list) => list.FindAll("h5").Select(name => name.TextContent.ToLower()).ToArray();

            var list = chat.Render<UsersList>();
            list.WaitForAssertion(() => Assert.Contains("marabel", Shown(list)), TimeSpan.FromSeconds(10));
            chat.Render<UserSearch>().Find("input").Input("mara");
            // The search for "mara" matches both users.
            Assert.Equal(["mara", "marabel"], Shown(list));
            // Removing marabel while the search is active must update the filtered list too.
            await list.FindAll("li").Single(user => user.QuerySelector("h5")!.TextContent.ToLower() == "marabel")
                .QuerySelectorAll("button").Single(option => option.TextContent.Contains("Remove")).ClickAsync(new MouseEventArgs());

            Assert.Equal(["mara"], Shown(list));
        }

        [Fact]
        public async Task While_a_user_is_being_added_the_add_button_submits_no_more_and_the_searched_list_then_shows_them()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var held = new HeldRequests("/api/user/create");
            await using var chat = await AdminChat(_api, held);
            var list = chat.Render<UsersList>();
            // Waits for the first load, so the list's later change comes from the added user.
            list.WaitForState(() => list.FindAll("h5").Any(), TimeSpan.FromSeconds(10));
            chat.Render<UserSearch>().Find("input").Input("nadia");
            var modal = chat.Render<ModalAddUser>();
            await modal.InvokeAsync(() => modal.Instance.Instance.Open());
            modal.Find("#adduser-name").Change("Nadia Park");
            modal.Find("#adduser-email").Change("nadia@added.com");
            var claims = modal.FindComponent<MudSelect<string>>();
            // The claims are set through the select's change callback instead of its popup.
            await claims.InvokeAsync(() => claims.Instance.SelectedValuesChanged.InvokeAsync(["Chat with Bots"]));

            var adding = modal.Find("form").SubmitAsync();
            modal.WaitForAssertion(() => Assert.Equal("Adding...", modal.Find(".btn-action-modal").TextContent));
            Assert.Equal("button", modal.Find(".btn-action-modal").GetAttribute("type"));
            held.Release.SetResult();
            await adding;

            // After release, the new user shows up in the list still filtered by "nadia".
            list.WaitForAssertion(() => Assert.Contains("Nadia Park", list.Markup));
        }

        [Fact]
        public async Task The_edit_modal_shows_auto_delete_for_a_user_with_a_limit_date_and_not_for_the_next_one_without()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            await using var chat = await AdminChat(_api);
            var modal = chat.Render<ModalEditUser>();
            // Sets the user, opens the modal, reads the field and cancels, so the modal is closed
            // again before the next user.
            async Task<bool> AutoDeleteShownFor(User user)
            {
                modal.Instance.EditUser = user;
                await modal.InvokeAsync(modal.Instance.Open);
                // The number-of-days field stands for the auto-delete option.
                var shown = modal.FindAll("#adduser-number-of-days").Any();
                await modal.Find(".btn-cancel-modal").ClickAsync(new MouseEventArgs());
                return shown;
            }

            Assert.True(await AutoDeleteShownFor(new User { Name = "Lena", Email = "lena@limited.com", LimitDate = DateTime.UtcNow.AddDays(10) }));
            Assert.False(await AutoDeleteShownFor(new User { Name = "Omar", Email = "omar@limited.com" }));
        }

        [Fact]
        public async Task An_import_without_a_chosen_layout_file_ends_its_loading_and_says_so()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            await using var chat = await AdminChat(_api);
            var modal = chat.Render<ModalImportUsers>();
            await modal.InvokeAsync(() => modal.Instance.Instance.Open());

            // Pressed with no layout file chosen.
            await modal.Find(".btn-action-modal").ClickAsync(new MouseEventArgs());

            // The loading overlay must be gone, and exactly one message shown.
            Assert.Empty(modal.FindAll(".loading-general-ey"));
            Assert.Single(chat.Services.GetRequiredService<ISnackbar>().ShownSnackbars);
        }
    }
}
