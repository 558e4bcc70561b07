extern alias Chat;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.Global;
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
            var options = chat.JSInterop.Invocations["select2Component.init"].First().Arguments[1];
            Assert.Equal("""{"dropDownParentId":"modal","placeHolder":"Pick a bot"}""", JsonSerializer.Serialize(options, JsonSerializerOptions.Web));
        }

        [Fact]
        public async Task The_drop_zone_takes_more_than_ten_chosen_files_up_to_its_count()
        {
            await using var chat = ChatFixture.CreateContext(_api);
            List<IBrowserFile> loaded = null;
            var zone = chat.Render<DropZone>(parameters => parameters.Add(drop => drop.MaxFileCount, 5).Add(drop => drop.FilesLoaded, files => loaded = files));
            zone.FindComponent<InputFile>().UploadFiles(Enumerable.Range(1, 11).Select(i => InputFileContent.CreateFromText($"page {i}", $"page{i}.txt")).ToArray());
            Assert.Equal(5, loaded?.Count);
        }

        [Fact]
        public async Task The_private_data_found_in_a_blocked_question_stays_on_the_bots_message()
        {
            var messages = new ChatMessagesStateService(new KnowledgeBaseStateService(null, null));
            var answer = new ChatMsg { Id = Guid.NewGuid(), AuthorType = ContactType.Bot, Message = "" };
            await messages.Add(answer);

            var blocked = answer.Clone();
            blocked.Message = "Blocked, detected Personally Identifiable Information in :<br><br><br>Write to -----------------";
            blocked.PersonalInformation = [new Entity { Text = "ana@corp.example", Category = "Email", ConfidenceScore = 0.8 }];
            await messages.Add(blocked);

            Assert.Equal("ana@corp.example", Assert.Single(Assert.Single(messages.Messages).PersonalInformation).Text);
        }

        [Fact]
        public async Task A_bots_plugins_show_chosen_when_its_configuration_opens_and_stay_when_it_is_saved()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = JsonSerializer.Deserialize<ContactBot>((await Read(admin.PostAsJsonAsync("/api/bot/create", new
                { Name = "Comparer", Owner = ApiFactory.Admin, Plugins = new Dictionary<Guid, string> { [DocumentCompare] = "Document Compare" } }), "Bot")).GetRawText());
            await using var chat = await ChatFixture.SignedInChat(_api);
            chat.Services.GetRequiredService<ContactBotStateServices>().Bot = bot;

            chat.Render<MudPopoverProvider>();
            var configuration = chat.Render<Configuration>();
            Assert.Contains("1 plugin has been selected", configuration.Markup);
            await configuration.Find("form").SubmitAsync();

            var saved = await Read(admin.GetAsync($"/api/bot/getById?botId={bot.Id}"), "Bot");
            Assert.Equal("Document Compare", saved.GetProperty("Plugins").GetProperty(DocumentCompare.ToString()).GetString());
        }
    }
}
