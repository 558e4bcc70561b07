extern alias Chat;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.Documents.Modals;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Base;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Pelvonor.Product.Guru.Tests.Chat;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Api
{
    /// <summary>[documents] A Word template whose comments ask the bot questions is built by the "guru-ondocumentbuild" consumer.</summary>
    public class BuiltDocumentJobTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// Invented facts, so an answer that holds them can only come from the uploaded file.
        /// </summary>
        private const string Knowledge = "The Zorblax battery lasts nineteen days on a single charge. The Zorblax comes in saffron, teal and graphite.";

        private readonly ApiFactory _api;

        public BuiltDocumentJobTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>A bot with one published .txt file, indexed by the queue consumer.</summary>
        private static async Task<Guid> BotWithKnowledge(HttpClient admin)
        {
            // KnowledgeBaseResponse set and the file uploaded live, so the published file is what
            // answers draw on.
            var bot = (await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Zorblax Guide", Owner = ApiFactory.Admin, KnowledgeBaseResponse = true }), "Bot")).GetProperty("Id").GetGuid();
            await Uploaded(admin, bot, "zorblax", "txt", Encoding.UTF8.GetBytes(Knowledge), live: true);
            return bot;
        }

        /// <summary>A .docx in the form BuiltDocumentServices reads: a "@renvedex" run whose comment holds the question, and a range commented "@eyguru question".</summary>
        private static byte[] Template()
        {
            using var stream = new MemoryStream();
            // The inner block disposes the package, which writes it out to the stream. ToArray
            // before that would give an incomplete file.
            using (var word = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                var main = word.AddMainDocumentPart();
                // Comment 0 holds a plain question and covers the "@renvedex" run. Comment 1
                // starts with "@eyguru" and covers ordinary text.
                main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments(
                    new Comment(new Paragraph(new Run(new Text("How long does the Zorblax battery last?")))) { Id = "0", Author = "Tester" },
                    new Comment(new Paragraph(new Run(new Text("@eyguru What colours does the Zorblax come in?")))) { Id = "1", Author = "Tester" });
                main.Document = new Document(new Body(
                    Commented("0", "Battery: ", "@renvedex"),
                    Commented("1", "Colour: ", "to be filled"),
                    new Paragraph(new Run(new Text("End of brief.")))));
            }
            return stream.ToArray();
        }

        /// <summary>
        /// The same shape Word writes: range start and end around the commented run, then a run
        /// with the reference.
        /// </summary>
        private static Paragraph Commented(string id, string label, string text) => new(
            new Run(new Text(label) { Space = SpaceProcessingModeValues.Preserve }),
            new CommentRangeStart { Id = id }, new Run(new Text(text)), new CommentRangeEnd { Id = id },
            new Run(new CommentReference { Id = id }));

        /// <summary>What BuildDocumentModal sends: the bot, the template's name and type, the caller's current tenant.</summary>
        private static async Task<Guid> Build(HttpClient admin, Guid bot)
        {
            var me = await Read(admin.GetAsync("/api/user/get"), "Data");
            return (await Read(admin.PostAsJsonAsync("/api/builtDocument/create", new
            {
                Document = new { ContactBotId = bot, Name = "brief.docx", Type = "docx", TenantId = me.GetProperty("CurrentTenantId").GetGuid(), TenantName = me.GetProperty("CurrentTenantName").GetString() },
                TemplateContent = Convert.ToBase64String(Template())
            }), "Data")).GetProperty("Id").GetGuid();
        }

        private static async Task<JsonElement[]> Listed(HttpClient admin) =>
            (await Read(admin.GetAsync("/api/builtDocument/get"), "Data")).EnumerateArray().ToArray();

        private static async Task WaitUntilBuilt(HttpClient admin, Guid id)
        {
            // Up to 100 tries at 100 ms, about 10 s. The method returns without failing when the
            // document isn't built by then.
            for (var i = 0; i < 100 && !(await Listed(admin)).Any(x => x.GetProperty("Id").GetGuid() == id && x.GetProperty("Status").GetInt32() == 1); i++)
                await Task.Delay(100);
        }

        /// <summary>The downloaded document's paragraphs, then any comment still in it.</summary>
        private static async Task<string[]> DownloadedText(HttpClient admin, Guid id)
        {
            var file = Convert.FromBase64String((await Read(admin.GetAsync($"/api/builtDocument/download?id={id}"), "File")).GetString()!);
            using var word = WordprocessingDocument.Open(new MemoryStream(file), false);
            // A document left with no comments part adds no lines.
            return word.MainDocumentPart!.Document.Body!.Elements<Paragraph>().Select(p => p.InnerText)
                .Concat(word.MainDocumentPart.WordprocessingCommentsPart?.Comments.Elements<Comment>().Select(c => "comment: " + c.InnerText) ?? [])
                .ToArray();
        }

        [Fact]
        public async Task A_template_is_built_with_the_bots_answers_and_the_open_page_hears_DocumentBuilt()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await BotWithKnowledge(admin);
            var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(_api.Server.BaseAddress, "chathub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => _api.Server.CreateHandler();
                })
                .Build();
            var built = new TaskCompletionSource<Guid>();
            // Registered before the start and login, so an early DocumentBuilt is not missed.
            hub.On<Guid>("DocumentBuilt", id => built.TrySetResult(id));
            await hub.StartAsync();
            await hub.InvokeAsync("Login", admin.DefaultRequestHeaders.Authorization!.Parameter, "BuildDocument");

            var document = await Build(admin, bot);
            // Throws TimeoutException if no announcement comes within 30 s.
            var announced = await built.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await hub.DisposeAsync();

            Assert.Equal(document, announced);
            var listed = Assert.Single(await Listed(admin), x => x.GetProperty("Id").GetGuid() == document);
            Assert.Equal(1, listed.GetProperty("Status").GetInt32());
            Assert.Equal("Zorblax Guide", listed.GetProperty("ContactBotName").GetString());
            Assert.Contains(await DownloadedText(admin, document), p => p.StartsWith("Battery: ") && p.Contains("nineteen days"));
        }

        [Fact]
        public async Task Each_placeholder_is_replaced_by_the_answer_to_its_own_comment_and_the_comments_go()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var document = await Build(admin, await BotWithKnowledge(admin));
            await WaitUntilBuilt(admin, document);

            var paragraphs = await DownloadedText(admin, document);

            // Exactly the three paragraphs and no "comment:" lines: nothing is added, and every
            // comment is removed.
            Assert.Equal(3, paragraphs.Length);
            Assert.StartsWith("Battery: ", paragraphs[0]);
            Assert.Contains("How long does the Zorblax battery last?", paragraphs[0]);
            Assert.DoesNotContain("@renvedex", paragraphs[0]);
            Assert.StartsWith("Colour: ", paragraphs[1]);
            Assert.Contains("What colours does the Zorblax come in?", paragraphs[1]);
            // The commented range's own text is replaced, not kept next to the answer.
            Assert.DoesNotContain("Colour: to be filled", paragraphs[1]);
            Assert.Equal("End of brief.", paragraphs[2]);
        }

        [Fact]
        public async Task A_deleted_document_leaves_the_list_and_the_others_stay()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await BotWithKnowledge(admin);
            var kept = await Build(admin, bot);
            var deleted = await Build(admin, bot);
            // Both builds are waited for before the delete, so the deletion doesn't overlap a
            // running build.
            await WaitUntilBuilt(admin, kept);
            await WaitUntilBuilt(admin, deleted);

            Assert.True((await Read(admin.GetAsync($"/api/builtDocument/delete?id={deleted}"), "Success")).GetBoolean());

            var listed = (await Listed(admin)).Select(x => x.GetProperty("Id").GetGuid()).ToArray();
            Assert.Contains(kept, listed);
            Assert.DoesNotContain(deleted, listed);
        }

        [Fact]
        public async Task A_deleted_document_is_not_downloaded_nor_one_of_another_tenant_downloaded_or_deleted()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await BotWithKnowledge(admin);
            var document = await Build(admin, bot);
            var deleted = await Build(admin, bot);
            await WaitUntilBuilt(admin, document);
            await WaitUntilBuilt(admin, deleted);
            await Read(admin.GetAsync($"/api/builtDocument/delete?id={deleted}"), "Success");
            // This user may build documents, but in another tenant.
            var (builder, _) = await _api.SignedInToOtherTenant("builder@elsewhere.example", "Build Documents");

            Assert.False((await admin.GetAsync($"/api/builtDocument/download?id={deleted}")).IsSuccessStatusCode);
            Assert.False((await builder.GetAsync($"/api/builtDocument/download?id={document}")).IsSuccessStatusCode);
            Assert.False((await builder.GetAsync($"/api/builtDocument/delete?id={document}")).IsSuccessStatusCode);
            // After the refused attempts the document still downloads.
            Assert.NotEmpty(await DownloadedText(admin, document));
        }

        [Fact]
        public async Task The_build_modal_passes_over_a_template_over_100_MB_and_builds_for_the_bot_it_shows_first()
        {
            // Gives this test its own token, as a circuit has.
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null);
            await BotWithKnowledge(await _api.SignedIn(ApiFactory.Admin));
            await using var chat = await ChatFixture.SignedInScreens(_api);
            var modal = chat.Render<BuildDocumentModal>();
            await modal.InvokeAsync(() => modal.Instance.Instance.Open());
            var shown = modal.WaitForElement("select option").GetAttribute("value");

            // 300L << 20 is 314,572,800 bytes, over 100 MB. The modal must pass over this file;
            // the template uploaded next is the one built.
            await modal.InvokeAsync(() => modal.FindComponent<InputFile>().Instance.OnChange.InvokeAsync(new InputFileChangeEventArgs([new BrowserFile("annual.docx", 300L << 20)])));
            modal.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Template(), "brief.docx"));
            await modal.Find("form").SubmitAsync();

            // The state service holds the document the modal submitted.
            var document = chat.Services.GetRequiredService<GenericStateService<Pelvonor.Product.Guru.Domain.BuiltDocument>>().StateValue;
            Assert.Equal(shown, document.ContactBotId.ToString());
        }
    }
}
