extern alias Chat;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Azure.Search.Documents;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.ApiServices;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Advance;
using Chat::Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Basic;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Pelvonor.Product.Guru.Application.Plugins;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Tests.Chat;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using W = DocumentFormat.OpenXml.Wordprocessing;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Api
{
    /// <summary>[knowledge] A bot's knowledge files: upload, reading and indexing by the queue consumer, publish, download, delete, Excel structure.</summary>
    public class KnowledgeJobTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public KnowledgeJobTests(ApiFactory api)
        {
            _api = api;
        }

        [Fact]
        public async Task The_chats_download_gives_no_file_when_the_api_refuses_it_for_want_of_a_session()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["ApiUrl"] = "http://localhost" }).Build();
            var client = _api.CreateClient();

            Assert.Null(await new KnowledgeApiServices(client, new ApiAuthServices(client, settings), settings).DownloadFile(Guid.NewGuid(), false));
        }

        /// <summary>
        /// Polls up to 300 times, 100 ms apart, so about 30 seconds plus the time the checks take.
        /// The final assert runs the condition once more, so a timeout fails the test instead of
        /// passing quietly.
        /// </summary>
        private static async Task Until(Func<Task<bool>> condition)
        {
            for (var i = 0; i < 300 && !await condition(); i++)
                await Task.Delay(100);
            Assert.True(await condition());
        }

        private async Task<(HttpClient Admin, Guid Bot)> AdminWithBot()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            return (admin, (await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Harbour", Owner = ApiFactory.Admin }), "Bot")).GetProperty("Id").GetGuid());
        }

        private static Task<HttpResponseMessage> Upload(HttpClient admin, Guid bot, string name, string extension, byte[] content) =>
            admin.PostAsJsonAsync("/api/knowledgebase/uploadfile", new
            {
                FileUpload = new { Author = "system", FileName = name, Extension = extension, Size = content.Length, ContactBotId = bot },
                Content = Convert.ToBase64String(content)
            });

        /// <summary>
        /// Lists every indexed passage of one file. A Guid prints as hex digits and hyphens only,
        /// so it goes into the quoted filter without escaping.
        /// </summary>
        private async Task<List<DataIndex>> Passages(Guid fileId) =>
            (await _api.Services.GetRequiredService<ISearchService<DataIndex>>().SearchAsync("*", new SearchOptions { Filter = $"FileId eq '{fileId}'" }))
                .Select(x => x.Document).ToList();

        /// <summary>
        /// The "File" property holds base64. With metadata false it decodes to the uploaded bytes,
        /// and with true to the read form: JSON with FileName, FileId and Blocks.
        /// </summary>
        private static async Task<string> Download(HttpClient admin, Guid fileId, bool metadata) =>
            Encoding.UTF8.GetString(Convert.FromBase64String((await Read(admin.GetAsync($"/api/knowledgebase/downloadbase?id={fileId}&metadata={metadata}"), "File")).GetString()));

        /// <summary>The first row a query over the Excel plug-in's tables gives, or null when the query fails.</summary>
        private static string FirstRow(string sql) =>
            new XlsxSqlPlugin().ExecuteQuery(sql) is (true, var rows) ? rows.Split('\n')[1].Trim() : null;

        /// <summary>
        /// ClosedXML counts rows and columns from 1, hence r + 1 and c + 1. The first array becomes
        /// the header row.
        /// </summary>
        private static byte[] Workbook(string sheet, params object[][] rows)
        {
            using var workbook = new XLWorkbook();
            var worksheet = workbook.AddWorksheet(sheet);
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    worksheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Helvetica is a standard-14 font, so nothing is embedded. Point (25, 700) lies inside an
        /// A4 page, so the text can be read back.
        /// </summary>
        private static byte[] Pdf(string text)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(25, 700), font);
            return builder.Build();
        }

        private static byte[] Docx(string text)
        {
            using var stream = new MemoryStream();
            // The inner using disposes the package before ToArray, so the stream holds the
            // complete file.
            using (var document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
                document.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text(text)))));
            return stream.ToArray();
        }

        private static byte[] Pptx(string text)
        {
            using var stream = new MemoryStream();
            // The inner using disposes the package before ToArray, so the stream holds the
            // complete file.
            using (var document = PresentationDocument.Create(stream, PresentationDocumentType.Presentation))
            {
                var presentation = document.AddPresentationPart();
                presentation.Presentation = new P.Presentation();
                presentation.AddNewPart<SlidePart>().Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(
                    new P.Shape(new P.TextBody(new A.BodyProperties(), new A.Paragraph(new A.Run(new A.Text(text))))))));
            }
            return stream.ToArray();
        }

        [Fact]
        public async Task A_file_uploaded_to_a_bot_is_read_indexed_and_downloaded_and_its_Excel_structure_changes_the_rows_table()
        {
            var (admin, bot) = await AdminWithBot();
            var text = Encoding.UTF8.GetBytes("The lighthouse keeper of Pelvonor is Oriana Vastel.");

            var notes = await Uploaded(admin, bot, "notes", "txt", text);

            // A one-sentence text gives exactly one passage.
            var passage = Assert.Single(await Passages(notes));
            Assert.Equal(bot.ToString(), passage.ContactBotId);
            Assert.Contains("Oriana Vastel", passage.Text);
            // Without metadata the download returns the uploaded bytes unchanged.
            Assert.Equal("The lighthouse keeper of Pelvonor is Oriana Vastel.", await Download(admin, notes, false));
            Assert.Contains("Oriana Vastel", await Download(admin, notes, true));

            var cargo = await Uploaded(admin, bot, "cargo", "xlsx", Workbook("Manifest", ["Container", "Weight Kg"], ["C-100", 1500], ["C-101", 2300]));
            var descriptor = JsonSerializer.Deserialize<ExcelDataDescriptor>(await Read(admin.GetAsync($"/api/excelDescriptor/getByFileUploadId?fileUploadId={cargo}"), "Data"));
            var sheet = Assert.Single(descriptor.Worksheets);
            Assert.Equal("Manifest", sheet.Name);
            Assert.Equal(new[] { "Container", "Weight Kg" }, sheet.Columns.Select(x => x.Name));
            // Two data rows follow the header, so the count is 2.
            Assert.Equal("2", FirstRow($"SELECT COUNT(*) FROM \"{sheet.Alias}\""));

            var weight = sheet.Columns.Single(x => x.Name == "Weight Kg");
            weight.Alias = "weight_kg";
            weight.DataType = "DECIMAL(18, 4)";
            await Read(admin.PostAsJsonAsync("/api/excelDescriptor/update", descriptor), "Data");

            // Waits for the changed descriptor to reach the table: 1500 + 2300 = 3800 over 2 rows,
            // queried through the new column alias.
            await Until(() => Task.FromResult(FirstRow($"SELECT SUM(weight_kg), COUNT(*) FROM \"{sheet.Alias}\"") == "3800\t2"));
        }

        [Fact]
        public async Task Each_kind_of_file_the_product_accepts_is_read_and_another_kind_is_refused()
        {
            var (admin, bot) = await AdminWithBot();
            var files = new (string Extension, byte[] Content)[]
            {
                ("txt", Encoding.UTF8.GetBytes("Tide word txt")), ("cs", Encoding.UTF8.GetBytes("// Tide word cs")),
                ("xml", Encoding.UTF8.GetBytes("<tide>Tide word xml</tide>")), ("csv", Encoding.UTF8.GetBytes("kind\nTide word csv")),
                ("pdf", Pdf("Tide word pdf")), ("docx", Docx("Tide word docx")), ("pptx", Pptx("Tide word pptx")),
            };

            // An extension outside the accepted kinds is refused at upload.
            Assert.False((await Upload(admin, bot, "tool", "exe", [1, 2, 3])).IsSuccessStatusCode);
            foreach (var (extension, content) in files)
                Assert.Contains("Tide word " + extension, await Download(admin, await Uploaded(admin, bot, "tide", extension, content), true));
            var sheet = await Uploaded(admin, bot, "tide", "xlsx", Workbook("Tides", ["Port", "Height"], ["Corva", 3]));
            Assert.NotNull(JsonSerializer.Deserialize<ExcelDataDescriptor>(await Read(admin.GetAsync($"/api/excelDescriptor/getByFileUploadId?fileUploadId={sheet}"), "Data")));
            // Seven files from the list plus the workbook make 8. The refused exe adds none.
            Assert.Equal(8, (await Read(admin.GetAsync($"/api/knowledgebase/getbases?contactBotId={bot}"), "Bases")).GetArrayLength());
        }

        [Fact]
        public async Task Chunks_are_joined_in_the_order_of_their_numbers_whatever_order_they_arrive_in()
        {
            var (admin, bot) = await AdminWithBot();
            var fileIdentifier = Guid.NewGuid();
            var parts = new[] { "first part, ", "second part, ", "last part." };

            JsonElement created = default;
            // The chunks go out as 2, 1, 3, so joining in arrival order would give the wrong text.
            foreach (var number in new[] { 2, 1, 3 })
            {
                var response = await admin.PostAsJsonAsync("/api/knowledgebase/uploadFileChunks", new
                {
                    FileIdentifier = fileIdentifier, ContactBotId = bot, FileName = "log", Extension = "txt", Size = 36,
                    ChunkNumber = number, TotalChunks = 3, IsFinalChunk = number == 3, ChunkData = Encoding.UTF8.GetBytes(parts[number - 1])
                });
                response.EnsureSuccessStatusCode();
                // Chunk 3 is flagged final, and only its response is read for the created
                // FileUpload.
                if (number == 3) created = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("FileUpload");
            }

            Assert.Equal("first part, second part, last part.", await Download(admin, created.GetProperty("Id").GetGuid(), false));
        }

        [Fact]
        public async Task Publishing_and_unpublishing_a_file_re_index_its_passages_with_its_Live_value()
        {
            var (admin, bot) = await AdminWithBot();
            var file = await Uploaded(admin, bot, "tides", "txt", Encoding.UTF8.GetBytes("High water at noon."));
            // A freshly uploaded file is indexed with Live false.
            Assert.False(Assert.Single(await Passages(file)).Live);

            (await admin.GetAsync($"/api/knowledgebase/PublishBase?id={file}&publish=True")).EnsureSuccessStatusCode();
            // Re-indexing happens later, so this polls. The pattern also requires that exactly one
            // passage remains.
            await Until(async () => await Passages(file) is [{ Live: true }]);

            (await admin.GetAsync($"/api/knowledgebase/PublishBase?id={file}&publish=False")).EnsureSuccessStatusCode();
            await Until(async () => await Passages(file) is [{ Live: false }]);
        }

        [Fact]
        public async Task A_deleted_file_leaves_the_bot_list_and_its_passages_leave_the_index()
        {
            var (admin, bot) = await AdminWithBot();
            var file = await Uploaded(admin, bot, "ferry", "txt", Encoding.UTF8.GetBytes("The ferry leaves hourly."));
            Assert.NotEmpty(await Passages(file));

            (await admin.DeleteAsync($"/api/knowledgebase/deletebase/?id={file}")).EnsureSuccessStatusCode();

            // The bot list drops the file at once. The index is emptied later, so the next line
            // polls.
            Assert.Equal(0, (await Read(admin.GetAsync($"/api/knowledgebase/getbases?contactBotId={bot}"), "Bases")).GetArrayLength());
            await Until(async () => (await Passages(file)).Count == 0);
        }

        [Fact]
        public async Task A_pdf_uploaded_again_under_another_name_is_read_as_that_file()
        {
            var (admin, bot) = await AdminWithBot();
            var content = Pdf("Harbour rules pdf");
            await Uploaded(admin, bot, "rules", "pdf", content);

            // Same bytes as "rules" under another name. The read must carry the copy's own name
            // and id, not those of the first upload.
            var copy = await Uploaded(admin, bot, "rules copy", "pdf", content);

            var read = JsonSerializer.Deserialize<JsonElement>(await Download(admin, copy, true));
            Assert.Equal(("rules copy", copy), (read.GetProperty("FileName").GetString(), read.GetProperty("FileId").GetGuid()));
            Assert.Contains("Harbour rules pdf", read.GetProperty("Blocks").GetRawText());
        }

        [Fact]
        public async Task The_side_bar_uploads_every_file_chosen_passes_over_one_too_large_and_its_anonymizer_label_switches_the_anonymizer()
        {
            // Same setup as in the chats-download test: this test's own token, as a circuit has.
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null);
            var (_, bot) = await AdminWithBot();
            await using var chat = await ChatFixture.SignedInScreens(_api);
            chat.Services.GetRequiredService<ContactBotStateServices>().Bot = new ContactBot { Id = bot, Name = "Harbour" };
            var knowledges = chat.Render<Knowledges>();
            knowledges.WaitForState(() => knowledges.FindComponents<InputFile>().Count == 1);

            // 300L << 20 is 300 MiB, over the 100 MB limit, so this file is passed over.
            await knowledges.InvokeAsync(() => knowledges.FindComponent<InputFile>().Instance.OnChange.InvokeAsync(new InputFileChangeEventArgs([new BrowserFile("survey.pdf", 300L << 20)])));
            knowledges.FindComponent<InputFile>().UploadFiles(Enumerable.Range(1, 11).Select(i => InputFileContent.CreateFromText($"Berth {i} takes ships up to {i * 10} metres.", $"berth{i}.txt")).ToArray());
            // Only the 11 text files are held. The oversized pdf adds none.
            Assert.Equal(11, chat.Services.GetRequiredService<KnowledgeBaseStateService>().ContactFiles.Count);

            // The switch is found through its label's "for" attribute, so renaming the label text
            // breaks this lookup.
            var anonymizer = knowledges.FindAll("label").Single(x => x.TextContent == "Source Anonymizer");
            knowledges.Find("#" + anonymizer.GetAttribute("for")).Change(true);
            Assert.True(chat.Services.GetRequiredService<KnowledgeSourceAnonymizerStateService<bool>>().StateValue);
            // Turning the anonymizer on must leave the playground flag off.
            Assert.False(chat.Services.GetRequiredService<PlaygroundStateService>().Playground);
        }

        [Fact]
        public async Task The_advance_view_opens_with_no_bot_or_a_nameless_one_says_a_file_is_too_large_and_lets_go_of_the_bot_when_closed()
        {
            // Same setup as in the chats-download test: this test's own token, as a circuit has.
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null);
            await using var chat = await ChatFixture.SignedInScreens(_api);
            // The popover and snackbar providers must be rendered for MudBlazor popovers and
            // snackbars to work. The message area renders alongside them.
            chat.Render<MudPopoverProvider>();
            chat.Render<MudSnackbarProvider>();
            chat.Render<TopMainMessageKnowledge>();
            var selected = chat.Services.GetRequiredService<ContactBotStateServices>();
            // An empty name checks that the view opens with a nameless bot.
            selected.Bot = new ContactBot { Id = Guid.NewGuid(), Name = "" };
            var view = chat.Render<UploadKnowledgeBases>();

            await view.InvokeAsync(() => view.FindComponent<InputFile>().Instance.OnChange.InvokeAsync(new InputFileChangeEventArgs([new BrowserFile("survey.pdf", 300L << 20)])));
            Assert.Contains(chat.Services.GetRequiredService<ISnackbar>().ShownSnackbars, x => x.Message == "survey.pdf: the file is larger than 100 MB");

            await chat.DisposeComponentsAsync();
            // After disposal the view must have detached from the bot state, which leaves the
            // private TriggerEvent field null. It is read by reflection, so renaming the field
            // breaks this test.
            Assert.Null(typeof(ContactBotStateServices).GetField("TriggerEvent", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(selected));
        }
    }
}
