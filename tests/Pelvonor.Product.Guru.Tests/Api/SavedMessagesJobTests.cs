extern alias Chat;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.ApiServices;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;
using Chat::Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Components;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Base;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Tests.Chat;
using Pelvonor.Product.Guru.Tests.Users;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Api
{
    /// <summary>[saved] Answers saved from the chat, listed, renamed and removed on /SavedMessages.</summary>
    public class SavedMessagesJobTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public SavedMessagesJobTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>What ModalSaveMessage sends for a bot's answer (the bot's tenant, the user's e-mail).</summary>
        private static async Task<JsonElement> Save(HttpClient admin, string name, Guid botId, Guid answerId)
        {
            // The tenant is read from the caller's profile on every save, so the saved message
            // always carries the tenant the caller is currently signed in to.
            var tenantId = (await Read(admin.GetAsync("/api/user/get"), "Data")).GetProperty("CurrentTenantId").GetGuid();
            // The answer's Id is the caller's answerId, and the duplicate-save test depends on it.
            // Saving the same answer again returns the record already stored.
            return await Read(admin.PostAsJsonAsync("/api/ChatMsgBookmark/create", new
            {
                Name = name,
                TenantId = tenantId,
                UserEmail = ApiFactory.Admin,
                ContactBotId = botId,
                BotName = "Bot " + botId.ToString()[..4],
                Prompt = new { Id = Guid.NewGuid(), Message = "Where does the Zorblax fruit grow?", AuthorType = 2 },
                Message = new { Id = answerId, Message = "On the floating islands of Quenmar.", AuthorType = 0 }
            }), "Data");
        }

        /// <summary>The names of the caller's saved messages from the given bots, as /SavedMessages loads them.</summary>
        private static async Task<string[]> SavedNames(HttpClient client, params Guid[] botIds) =>
            (await Read(client.GetAsync("/api/ChatMsgBookmark/get"), "Data")).EnumerateArray()
                .Where(x => botIds.Contains(x.GetProperty("ContactBotId").GetGuid()))
                .Select(x => x.GetProperty("Name").GetString()).Order().ToArray();

        [Fact]
        public async Task Answers_saved_from_two_bots_are_listed_renamed_and_removed()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            // Fresh bot ids keep SavedNames blind to saved messages that other tests in this class
            // left in the shared ApiFactory store.
            var (islandsBot, harvestBot) = (Guid.NewGuid(), Guid.NewGuid());
            var islands = await Save(admin, "Islands", islandsBot, Guid.NewGuid());
            var harvest = await Save(admin, "Harvest", harvestBot, Guid.NewGuid());
            // SavedNames sorts the names, so the expected array is alphabetical, not in save
            // order.
            Assert.Equal(new[] { "Harvest", "Islands" }, await SavedNames(admin, islandsBot, harvestBot));

            // Update takes the whole record as create returned it. Round-tripping through a
            // dictionary keeps every other field as the API sent it, and only Name changes.
            var renamed = JsonSerializer.Deserialize<Dictionary<string, object>>(islands.GetRawText());
            renamed["Name"] = "Quenmar islands";
            await Read(admin.PostAsJsonAsync("/api/ChatMsgBookmark/update", renamed), "Data");
            // Delete is a GET with the id in the query string. Its reply is checked through
            // "Success" because it has no "Data".
            await Read(admin.GetAsync($"/api/ChatMsgBookmark/delete?savedMessageId={harvest.GetProperty("Id")}"), "Success");

            // A new sign-in of the same user lists what the server stored, not what the first
            // session still holds.
            Assert.Equal(new[] { "Quenmar islands" }, await SavedNames(await _api.SignedIn(ApiFactory.Admin), islandsBot, harvestBot));
        }

        [Fact]
        public async Task Saving_the_same_answer_twice_keeps_one_saved_message_with_the_last_name()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var (bot, answer) = (Guid.NewGuid(), Guid.NewGuid());

            var saved = await Save(admin, "First name", bot, answer);
            // Same bot and same answer with another name: create acts on the existing record, so
            // the Id stays and the last name wins.
            var again = await Save(admin, "Second name", bot, answer);

            Assert.Equal(saved.GetProperty("Id").GetGuid(), again.GetProperty("Id").GetGuid());
            Assert.Equal(new[] { "Second name" }, await SavedNames(admin, bot));
        }

        [Fact]
        public async Task A_user_without_save_or_share_response_is_refused()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var me = await Read(admin.GetAsync("/api/user/get"), "Data");
            // The new user holds only "Chat with Bots", with neither the save nor the share
            // permission.
            await Read(admin.PostAsJsonAsync("/api/user/create", new
            {
                Email = "reader@pelvonor.example",
                Name = "Reader",
                Claims = new[] { "Chat with Bots" },
                CurrentTenantId = me.GetProperty("CurrentTenantId").GetGuid(),
                CurrentTenantName = me.GetProperty("CurrentTenantName").GetString(),
                CurrentCountry = me.GetProperty("CurrentCountry").GetString(),
                CurrentAccountCode = me.GetProperty("CurrentAccountCode").GetString()
            }), "User");

            var reader = await _api.SignedIn("reader@pelvonor.example");

            // Even listing one's own saved messages is refused without the permission. The check
            // comes before any data is read.
            Assert.Equal(HttpStatusCode.Forbidden, (await reader.GetAsync("/api/ChatMsgBookmark/get")).StatusCode);
        }

        [Fact]
        public async Task Another_user_can_neither_read_change_nor_remove_a_saved_message()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = Guid.NewGuid();
            var saved = await Save(admin, "Mine", bot, Guid.NewGuid());
            // The colleague does hold "Save Response". The Forbidden replies below therefore come
            // from not owning the message, not from a missing permission.
            await UsersJobTests.AddUser(admin, "colleague@pelvonor.example", null, "Save Response");
            var colleague = await _api.SignedIn("colleague@pelvonor.example");
            // The rename payload is the admin's record, with its Id, so the update targets a
            // message the colleague does not own.
            var renamed = JsonSerializer.Deserialize<Dictionary<string, object>>(saved.GetRawText());
            renamed["Name"] = "Theirs";

            Assert.Equal(HttpStatusCode.Forbidden, (await colleague.GetAsync($"/api/ChatMsgBookmark/getById?savedMessageId={saved.GetProperty("Id")}")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await colleague.PostAsJsonAsync("/api/ChatMsgBookmark/update", renamed)).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await colleague.GetAsync($"/api/ChatMsgBookmark/delete?savedMessageId={saved.GetProperty("Id")}")).StatusCode);
            // After the three refused calls, the admin's message is still there under its first
            // name.
            Assert.Equal(new[] { "Mine" }, await SavedNames(admin, bot));
        }

        [Fact]
        public async Task A_saved_conversation_shows_the_question_at_the_time_it_was_asked()
        {
            // Gives this test its own circuit state, and with it its own token, before the sign-in
            // below.
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null);
            await using var chat = await ChatFixture.SignedInScreens(_api);
            // The answer is stamped 7 seconds later (09:15:07). Showing the answer's time on the
            // question would fail the assertion.
            var asked = new DateTime(2024, 5, 1, 9, 15, 0);
            chat.Services.GetRequiredService<GenericStateService<ChatMsgBookmark>>().StateValue = new ChatMsgBookmark
            {
                Prompt = new ChatMsg { AuthorType = ContactType.User, Message = "Where does the Zorblax fruit grow?", CreatedAt = asked },
                Message = new ChatMsg { AuthorType = ContactType.Bot, ContactName = "Q", Message = "On the floating islands of Quenmar.", Completed = true, CreatedAt = asked.AddSeconds(7) }
            };

            var conversation = chat.Render<SavedMessageConversation>();

            // li.right is the question's entry, so its time must be the question's own.
            Assert.Contains("09:15:00", conversation.Find("li.right .conversation-name small").TextContent);
        }

        [Fact]
        public async Task An_answer_the_api_does_not_save_keeps_the_save_form_open_with_its_name_and_says_so()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null);
            await using var chat = await ChatFixture.SignedInScreens(_api);
            // The modal saves for the selected bot, so one must be set before it opens.
            chat.Services.GetRequiredService<ContactBotStateServices>().Bot = new ContactBot { Id = Guid.NewGuid(), Name = "Atlas" };
            var modal = chat.Render<ModalSaveMessage>();
            await modal.InvokeAsync(() => modal.Instance.Instance.Open());
            await chat.Services.GetRequiredService<IApiPetitionHandler>().GetAsync("auth/logout"); // the session closes meanwhile

            modal.Find("#message-name-saved").Change("Islands");
            await modal.Find("form").SubmitAsync();

            // The typed name stays in the form, so the user can submit again without retyping.
            Assert.Equal("Islands", modal.Find("#message-name-saved").GetAttribute("value"));
            Assert.Contains(chat.Services.GetRequiredService<ISnackbar>().ShownSnackbars, x => x.Message == "The message could not be saved");
        }
    }
}
