extern alias Chat;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Bots.BotList;
using Chat::Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.Messages;
using Chat::Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;
using Chat::Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components;
using Chat::Pelvonor.Product.Guru.Chat.StateServices;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Chat::Pelvonor.Product.Guru.Chat.Shared.Component;
using Chat::Pelvonor.Product.Guru.Chat.Utils;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Tests.Api;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Chat
{
    /// <summary>What the chat screen keeps of a streamed message, and what the bot's configuration tab loads and saves.</summary>
    public class ChatScreenTests : IClassFixture<ApiFactory>
    {
        private static readonly Guid DocumentCompare = new("53d36f7c-7f99-4eb9-a774-2f8e2e011e81");
        private readonly ApiFactory _api;

        public ChatScreenTests(ApiFactory api)
        {
            _api = api;
        }

        [Fact]
        public void A_link_or_image_the_answer_already_holds_stays_whole_and_a_bare_address_becomes_a_link()
        {
            var html = SanityCheck.TransformHtml("See <a href=\"https://www.pelvonor.com/help\">the help</a> and <img src=\"https://cdn.pelvonor.com/logo.png\"> or support.pelvonor.com<br>Thanks");

            Assert.Equal("See <a href=\"https://www.pelvonor.com/help\">the help</a> and <img src=\"https://cdn.pelvonor.com/logo.png\"> or "
                + "<a href=\"http://support.pelvonor.com\" target=\"_blank\">support.pelvonor.com</a><br>Thanks", html);
        }

        [Fact]
        public async Task The_select2_script_gets_the_dropdown_parent_and_the_placeholder()
        {
            await using var chat = ChatFixture.CreateContext(_api);
            chat.Render<Select2>(parameters => parameters.Add(select => select.Id, "bots").Add(select => select.DropDownParentId, "modal").Add(select => select.PlaceHolder, "Pick a bot"));
            // Arguments[1] is the options object given to the init call.
            var options = chat.JSInterop.Invocations["select2Component.init"].First().Arguments[1];
            // Web options give camelCase names, the form the script reads.
            Assert.Equal("""{"dropDownParentId":"modal","placeHolder":"Pick a bot"}""", JsonSerializer.Serialize(options, JsonSerializerOptions.Web));
        }

        [Fact]
        public async Task The_drop_zone_takes_more_than_ten_chosen_files_up_to_its_count()
        {
            await using var chat = ChatFixture.CreateContext(_api);
            List<IBrowserFile> loaded = null;
            var zone = chat.Render<DropZone>(parameters => parameters.Add(drop => drop.MaxFileCount, 5).Add(drop => drop.FilesLoaded, files => loaded = files));
            // Eleven files are offered, more than ten, and MaxFileCount of 5 must cap what
            // FilesLoaded receives.
            zone.FindComponent<InputFile>().UploadFiles(Enumerable.Range(1, 11).Select(i => InputFileContent.CreateFromText($"page {i}", $"page{i}.txt")).ToArray());
            Assert.Equal(5, loaded?.Count);
        }

        [Fact]
        public async Task The_private_data_found_in_a_blocked_question_stays_on_the_bots_message()
        {
            // The knowledge base is built with nulls. Add must not touch them on this path.
            var messages = new ChatMessagesStateService(new KnowledgeBaseStateService(null, null));
            var answer = new ChatMsg { Id = Guid.NewGuid(), AuthorType = ContactType.Bot, Message = "" };
            await messages.Add(answer);

            // A clone keeps the Id, so this second Add updates the existing entry instead of
            // adding one (see the Single below).
            var blocked = answer.Clone();
            blocked.Message = "Blocked, detected Personally Identifiable Information in :<br><br><br>Write to -----------------";
            blocked.PersonalInformation = [new Entity { Text = "ana@corp.example", Category = "Email", ConfidenceScore = 0.8 }];
            await messages.Add(blocked);

            // The PersonalInformation of the later update must remain on the one message.
            Assert.Equal("ana@corp.example", Assert.Single(Assert.Single(messages.Messages).PersonalInformation).Text);
        }

        [Fact]
        public async Task A_bots_plugins_show_chosen_when_its_configuration_opens_and_stay_when_it_is_saved()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var admin = await _api.SignedIn(ApiFactory.Admin);
            // The plugin is set at creation, so the configuration tab must show it as already
            // chosen.
            var bot = JsonSerializer.Deserialize<ContactBot>((await Read(admin.PostAsJsonAsync("/api/bot/create", new
                { Name = "Comparer", Owner = ApiFactory.Admin, Plugins = new Dictionary<Guid, string> { [DocumentCompare] = "Document Compare" } }), "Bot")).GetRawText());
            await using var chat = await ChatFixture.SignedInChat(_api);
            chat.Services.GetRequiredService<ContactBotStateServices>().Bot = bot;

            // MudBlazor selects need a popover provider rendered in the same context.
            chat.Render<MudPopoverProvider>();
            var configuration = chat.Render<Configuration>();
            Assert.Contains("1 plugin has been selected", configuration.Markup);
            // The form is submitted with nothing changed. Saving must keep the plugin already
            // stored.
            await configuration.Find("form").SubmitAsync();

            var saved = await Read(admin.GetAsync($"/api/bot/getById?botId={bot.Id}"), "Bot");
            Assert.Equal("Document Compare", saved.GetProperty("Plugins").GetProperty(DocumentCompare.ToString()).GetString());
        }

        [Fact]
        public async Task A_favourite_bot_without_a_name_leaves_the_bot_list_showing_the_other_favourites()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null);
            await using var chat = await ChatFixture.SignedInScreens(_api);
            // The first favourite has no name and an empty Id. It must not stop the list from
            // showing Atlas.
            chat.Services.GetRequiredService<ContactGroupsStateServices>().ContactGroupsFiltered =
                [new ContactGroup { Name = "Bots", ContactBots = [new ContactBot { Name = "", Favorite = true }, new ContactBot { Id = Guid.NewGuid(), Name = "Atlas", Favorite = true }] }];

            Assert.Contains("Atlas", chat.Render<BotGroupList>().Markup);
        }

        /// <summary>A screen part that keeps the bot it last heard of.</summary>
        private sealed class BotListener(ContactBotStateServices selected)
        {
            public ContactBot Heard { get; private set; }
            public void Changed() => Heard = selected.Bot;
        }

        [Fact]
        public void Two_parts_of_a_screen_listening_to_the_selected_bot_both_hear_a_new_selection()
        {
            // Its dependency is null. Setting Bot here must only raise the event.
            var selected = new ContactBotStateServices(null);
            var (title, side) = (new BotListener(selected), new BotListener(selected));
            // Both handlers are on the same event, so one assignment must reach every subscriber.
            selected.OnStateChanged += title.Changed;
            selected.OnStateChanged += side.Changed;

            selected.Bot = new ContactBot { Name = "Atlas" };

            Assert.Equal("Atlas", title.Heard?.Name);
            Assert.Equal("Atlas", side.Heard?.Name);
        }

        [Fact]
        public async Task An_open_conversation_shows_its_messages_with_their_own_times_and_the_private_data_under_its_own_heading()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null);
            await using var chat = await ChatFixture.SignedInScreens(_api);
            var bot = new ContactBot { Id = Guid.NewGuid(), Name = "Q" };
            chat.Services.GetRequiredService<ContactBotStateServices>().Bot = bot;
            // The answer below is 7 seconds later, so each entry must show its own time.
            var question = new ChatMsg { Id = Guid.NewGuid(), ContactUserId = bot.Id, AuthorType = ContactType.User, Message = "Write to ana@corp.example", CreatedAt = new DateTime(2024, 5, 1, 9, 15, 0) };
            chat.Services.GetRequiredService<ChatMessagesStateService>().Messages = [question, new ChatMsg
            {
                Id = Guid.NewGuid(), ContactUserId = bot.Id, ContactName = bot.Name, AuthorType = ContactType.Bot, PromptId = question.Id, Completed = true,
                Message = "Blocked", CreatedAt = question.CreatedAt.AddSeconds(7), References = [new SourceReference { Name = "policy.txt" }],
                PersonalInformation = [new Entity { Text = "ana@corp.example", Category = "Email", ConfidenceScore = 0.8 }]
            }];

            var list = chat.Render<MessageList>();

            Assert.Contains("Write to ana@corp.example", list.Markup);
            Assert.Contains("09:15:00", list.Find("li.right .conversation-name small").TextContent);
            // The button's data-bs-target is a CSS selector for its panel, so Find gives the panel
            // that holds the private data.
            var privateData = list.FindAll("button.accordion-button").Single(x => x.TextContent.Contains("Personally Identifiable Information"));
            Assert.Contains("ana@corp.example", list.Find(privateData.GetAttribute("data-bs-target")).TextContent);
        }
    }
}
