extern alias Chat;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Integrations;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Prompting;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Microsoft.Extensions.DependencyInjection;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Tests.Api;
using Pelvonor.Product.Guru.Tests.Chat;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Prompting
{
    /// <summary>[prompting] Partial prompts, prompt engineering per tenant and per bot, and the Guru Vision frame.</summary>
    public class PromptingJobTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public PromptingJobTests(ApiFactory api)
        {
            _api = api;
        }

        [Fact]
        public async Task The_bots_advance_view_lists_the_partial_prompts_and_shows_the_saved_bot_prompt_when_reopened_and_vision_frames_the_sessions_one_time_id()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var admin = await _api.SignedIn(ApiFactory.Admin);
            // The partial prompt must exist before the view opens, so its table has a row to list.
            await Read(admin.PostAsJsonAsync("/api/partialPrompt/create", new { Name = "Tone", Prompt = "Answer in a friendly tone.", Author = ApiFactory.Admin }), "Data");
            // The API's bot JSON is read into the Chat's ContactBot, so it can be set as the
            // selected bot the view works on.
            var bot = JsonSerializer.Deserialize<ContactBot>((await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Helpdesk", Owner = ApiFactory.Admin }), "Bot")).GetRawText());
            await using var chat = await ChatFixture.SignedInChat(_api);
            chat.Services.GetRequiredService<ContactBotStateServices>().Bot = bot;

            var view = chat.Render<BotPartialPrompt>();
            // The table loads from the API after render, hence the waits of up to ten seconds.
            view.WaitForAssertion(() => Assert.Contains("Answer in a friendly tone.", view.Find("table").TextContent), TimeSpan.FromSeconds(10));
            view.Find(".middle-row textarea").Change("Always mention the ticket number.");
            await view.Find(".user-chat-topbar button.btn-main").ClickAsync(new());
            // The view is disposed and a new one rendered, so the value shown comes from storage
            // and not from the first component's state.
            view.Dispose();
            var reopened = chat.Render<BotPartialPrompt>();
            reopened.WaitForAssertion(() => Assert.Equal("Always mention the ticket number.", reopened.Find(".middle-row textarea").GetAttribute("value")), TimeSpan.FromSeconds(10));

            var vision = chat.Render<Vision>();
            vision.WaitForAssertion(() => Assert.StartsWith("http://vision/vision?id=", vision.Find("iframe").GetAttribute("src")), TimeSpan.FromSeconds(10));
            var sessions = (await Read(admin.GetAsync("/api/auth/sessions"), "Data")).EnumerateArray().Select(x => x.GetProperty("Oti").GetString());
            // The id after "id=" in the frame's source must be the Oti of one of the admin's
            // sessions.
            Assert.Contains(vision.Find("iframe").GetAttribute("src").Split("id=")[1], sessions);
        }

        [Fact]
        public async Task A_question_to_a_bot_carries_the_bot_prompt_saved_for_it()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var tenant = (await Read(admin.GetAsync("/api/user/get"), "Data")).GetProperty("CurrentTenantId").GetGuid();
            var bot = (await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Printers", Owner = ApiFactory.Admin }), "Bot")).GetProperty("Id").GetGuid();
            await Uploaded(admin, bot, "printers", "txt", System.Text.Encoding.UTF8.GetBytes("Reset the printer by holding the red button."), live: true);
            // The enum is sent as its number.
            await Read(admin.PostAsJsonAsync("/api/promptEngineering/create", new { TenantId = tenant, BotId = bot, Type = (int)PromptsEngineeringTypes.Bot, BotPrompt = "Always quote the ticket number." }), "Data");

            // The answer itself is not checked. Only the master prompt recorded for it is.
            await Read(admin.PostAsJsonAsync("/api/prompt/Answer", new { Prompt = "How do I reset the printer?", ContactBotId = bot, MessageId = Guid.NewGuid(), Messages = Array.Empty<object>() }), "Data");

            string masterPrompt = null;
            // Prompt data is written after the answer returns, so it is polled up to 100 times,
            // 100 ms apart. FirstOrDefault stays null while there are no rows.
            for (var i = 0; i < 100 && masterPrompt == null; i++, await Task.Delay(100))
                masterPrompt = (await Read(admin.GetAsync("/api/reports/getPromptData?botName=Printers"), "Data")).EnumerateArray().Select(x => x.GetProperty("MasterPrompt").GetString()).FirstOrDefault();
            Assert.Contains("Always quote the ticket number.", masterPrompt);
        }

        [Fact]
        public async Task An_update_of_a_partial_prompt_id_that_is_not_stored_stores_it_under_that_id()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var missing = Guid.NewGuid();

            // Updating an id that is not stored must insert it under that id, with the id's string
            // as partition key.
            var updated = await Read(admin.PostAsJsonAsync("/api/partialPrompt/update", new { Id = missing, PartitionKey = missing.ToString(), Name = "Ghost", Prompt = "Boo." }), "Data");

            Assert.Equal(missing, updated.GetProperty("Id").GetGuid());
            Assert.Equal("Boo.", (await Read(admin.GetAsync($"/api/partialPrompt/getById?partialPromptId={missing}"), "Data")).GetProperty("Prompt").GetString());
            // Single also proves the update left no second "Ghost" row.
            Assert.Single((await Read(admin.GetAsync("/api/partialPrompt/getAll"), "Data")).EnumerateArray(), x => x.GetProperty("Name").GetString() == "Ghost");
        }

        [Fact]
        public async Task Prompt_engineering_is_listed_only_in_the_tenant_of_the_token()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var home = (await Read(admin.GetAsync("/api/user/get"), "Data")).GetProperty("CurrentTenantId").GetGuid();
            var acme = (await Read(admin.PostAsJsonAsync("/api/tenant/create", new { Name = "Acme", AccountCode = "ACME1", Country = "co", Author = ApiFactory.Admin }), "Data")).GetProperty("Id").GetGuid();
            // Gives the admin access to Acme, so it can switch to that tenant.
            await Read(admin.PostAsJsonAsync("/api/tenantacl/create", new { Email = ApiFactory.Admin, TenantId = acme, TenantName = "Acme", Country = "co", AccountCode = "ACME1", Claims = new[] { "Create Bots" } }), "Data");
            await Read(admin.PostAsJsonAsync("/api/promptEngineering/create", new { TenantId = home, Type = 1, MasterPrompt = "Home master" }), "Data");
            async Task<string[]> MastersIn(Guid tenant)
            {
                // The tenant comes from the token, so after ChangeTenant the admin signs in again.
                // Reassigning admin makes every later call use the new token.
                await Read(admin.PostAsJsonAsync("/api/user/ChangeTenant", tenant), "User");
                admin = await _api.SignedIn(ApiFactory.Admin);
                return (await Read(admin.GetAsync("/api/promptEngineering/getAll"), "Data")).EnumerateArray().Where(x => x.GetProperty("Type").GetInt32() == 1).Select(x => x.GetProperty("MasterPrompt").GetString()).ToArray();
            }

            // Acme lists nothing while only the home tenant has a master prompt.
            Assert.Empty(await MastersIn(acme));
            await Read(admin.PostAsJsonAsync("/api/promptEngineering/create", new { TenantId = acme, Type = 1, MasterPrompt = "Acme master" }), "Data");
            Assert.Equal(["Acme master"], await MastersIn(acme));
            Assert.Equal(["Home master"], await MastersIn(home));
        }
    }
}
