using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Api
{
    public class BotJobTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public BotJobTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>
        /// Sorted, so assertions don't depend on the order the API lists bots in.
        /// </summary>
        private static async Task<string[]> BotNames(HttpClient client) =>
            (await Read(client.GetAsync("/api/bot/getUserBots"), "Bots")).EnumerateArray().Select(x => x.GetProperty("Name").GetString()).Order().ToArray();

        [Fact]
        public async Task The_admin_opens_a_tenant_and_creates_configures_shares_favorites_and_deletes_its_bots()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var home = (await Read(admin.GetAsync("/api/user/get"), "Data")).GetProperty("CurrentTenantId").GetGuid();
            var tenant = await Read(admin.PostAsJsonAsync("/api/tenant/create", new { Name = "Acme", AccountCode = "ACME1", Country = "co", Author = ApiFactory.Admin }), "Data");
            var tenantId = tenant.GetProperty("Id").GetGuid();
            // The admin is granted claims in the new tenant before switching to it.
            await Read(admin.PostAsJsonAsync("/api/tenantacl/create", new { Email = ApiFactory.Admin, TenantId = tenantId, TenantName = "Acme", Country = "co", AccountCode = "ACME1", Claims = new[] { "Create Bots", "Create Users" } }), "Data");
            Assert.Contains(tenantId, (await Read(admin.GetAsync("/api/tenantacl/Get"), "Data")).EnumerateArray().Select(x => x.GetProperty("TenantId").GetGuid()));

            await Read(admin.PostAsJsonAsync("/api/user/ChangeTenant", tenantId), "User");
            // Signs in again after the tenant change so the client carries a token issued after
            // it; the bots below are then created in Acme.
            admin = await _api.SignedIn(ApiFactory.Admin);
            var support = await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Support", Owner = ApiFactory.Admin }), "Bot");
            var sales = await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Sales", Owner = ApiFactory.Admin }), "Bot");
            Assert.Equal(tenantId, support.GetProperty("TenantId").GetGuid());
            Assert.Equal(new[] { "Sales", "Support" }, await BotNames(admin));

            // Round-trips the bot's own JSON so the update sends every field and changes only
            // those set next.
            var changed = JsonSerializer.Deserialize<Dictionary<string, object>>(support.GetRawText());
            changed["Description"] = "Answers customers"; changed["AccuracyLevel"] = 7; changed["Favorite"] = true;
            changed["Embeded"] = true; changed["AllowAnonymous"] = true; changed["GreetingEnabled"] = true; changed["GreetingMessage"] = "Hi"; changed["AppendPrompt"] = "Be brief";
            await Read(admin.PostAsJsonAsync("/api/bot/update", changed), "Bot");
            var stored = (await Read(admin.GetAsync("/api/bot/getUserBots"), "Bots")).EnumerateArray().Single(x => x.GetProperty("Name").GetString() == "Support");
            Assert.Equal(("Answers customers", 7, true, "Be brief"), (stored.GetProperty("Description").GetString(), stored.GetProperty("AccuracyLevel").GetInt32(), stored.GetProperty("Favorite").GetBoolean(), stored.GetProperty("AppendPrompt").GetString()));
            // Compared as text, so both a JSON true and the string "true" pass.
            Assert.Equal("true", (await Read(admin.GetAsync($"/api/bot/allowAnonymous?botId={support.GetProperty("Id")}"), "Success")).ToString().ToLower());

            await Read(admin.PostAsJsonAsync("/api/user/create", new { Email = "helper@pelvonor.example", Name = "Helper", Claims = new[] { "Chat with Bots" }, CurrentTenantId = tenantId, CurrentTenantName = "Acme", CurrentCountry = "co", CurrentAccountCode = "ACME1" }), "User");
            var acl = await Read(admin.PostAsJsonAsync("/api/botacl/create", new { ContactBotId = support.GetProperty("Id").GetGuid(), ContactBotname = "Support", TenantId = tenantId, TenantName = "Acme", Email = "helper@pelvonor.example" }), "Data");
            Assert.Contains("helper@pelvonor.example", (await Read(admin.GetAsync($"/api/botacl/getByBotId?botId={support.GetProperty("Id")}"), "Data")).EnumerateArray().Select(x => x.GetProperty("Email").GetString()));
            // The result isn't read here; the next assertion checks that the entry is gone.
            await admin.GetAsync($"/api/botacl/delete?botAclId={acl.GetProperty("Id")}");
            Assert.DoesNotContain("helper@pelvonor.example", (await Read(admin.GetAsync($"/api/botacl/getByBotId?botId={support.GetProperty("Id")}"), "Data")).EnumerateArray().Select(x => x.GetProperty("Email").GetString()));

            await Read(admin.GetAsync($"/api/bot/delete?botId={sales.GetProperty("Id")}"), "Success");
            Assert.Equal(new[] { "Support" }, await BotNames(admin));

            await Read(admin.PostAsJsonAsync("/api/user/ChangeTenant", home), "User");
            // Back in the home tenant, Acme's bot is no longer listed.
            Assert.DoesNotContain("Support", await BotNames(await _api.SignedIn(ApiFactory.Admin)));
        }

        [Fact]
        public async Task A_bot_name_over_25_characters_is_refused_with_a_message()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);

            // 26 characters, one over the limit.
            var refused = await admin.PostAsJsonAsync("/api/bot/create", new { Name = new string('n', 26), Owner = ApiFactory.Admin });

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("Bot Name Exceed 25 length", (await refused.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Message").GetString());
            // Exactly 25 is accepted, so the limit is inclusive.
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/bot/create", new { Name = new string('n', 25), Owner = ApiFactory.Admin })).StatusCode);
        }

        [Fact]
        public async Task A_new_bot_is_open_to_its_author_and_to_its_owner()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            async Task<string[]> AclsOfNewBot(string owner)
            {
                var bot = await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Owned", Owner = owner }), "Bot");
                return (await Read(admin.GetAsync($"/api/botacl/getByBotId?botId={bot.GetProperty("Id")}"), "Data")).EnumerateArray().Select(x => x.GetProperty("Email").GetString()).Order().ToArray();
            }

            // Author and owner each get an entry. When they are the same person only one entry is
            // made, not a duplicate.
            Assert.Equal(new[] { ApiFactory.Admin, "owner@pelvonor.example" }, await AclsOfNewBot("owner@pelvonor.example"));
            Assert.Equal(new[] { ApiFactory.Admin }, await AclsOfNewBot(ApiFactory.Admin));
        }

        [Fact]
        public async Task A_user_who_may_update_bots_does_not_change_move_or_delete_a_bot_of_another_tenant()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Guarded", Owner = ApiFactory.Admin }), "Bot");
            // The editor may update bots, but only in a tenant of their own.
            var (editor, otherTenant) = await _api.SignedInToOtherTenant("editor@elsewhere.example", "Create Bots", "Update Bots");

            var changed = JsonSerializer.Deserialize<Dictionary<string, object>>(bot.GetRawText());
            // Tries both a rename and a move into the editor's tenant in one update.
            changed["Name"] = "Taken"; changed["TenantId"] = otherTenant;

            Assert.Equal(HttpStatusCode.Forbidden, (await editor.PostAsJsonAsync("/api/bot/update", changed)).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await editor.GetAsync($"/api/bot/delete?botId={bot.GetProperty("Id")}")).StatusCode);
            var stored = await Read(admin.GetAsync($"/api/bot/getById?botId={bot.GetProperty("Id")}"), "Bot");
            // The bot keeps its name and tenant and is not deleted.
            Assert.Equal(("Guarded", bot.GetProperty("TenantId").GetGuid(), false), (stored.GetProperty("Name").GetString(), stored.GetProperty("TenantId").GetGuid(), stored.GetProperty("Deleted").GetBoolean()));
        }
    }
}
