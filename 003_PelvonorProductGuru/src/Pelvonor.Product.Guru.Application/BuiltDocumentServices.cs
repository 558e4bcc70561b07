/*
 * Builds a Word document from an uploaded .docx template by replacing comment-marked spots with
 * answers from the prompt service. Template and result live in blob storage, and document records
 * live in Cosmos DB. Create uploads the template, stores the record and queues the new id;
 * BuiltDocument loads the template through GetTemplate, rewrites every tagged comment, and
 * SaveResult uploads the output beside the template with a "_result.docx" suffix, which
 * GetBuiltDocument later reads back. Every blob access rebuilds its path with GetFileUploadPath,
 * so ContactBotId, CreatedAt and Id must not change after Create.
 */
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application
{
    public class BuiltDocumentServices : IBuiltDocumentServices
    {
        private readonly IBlobService _blobService;

        /// <summary>
        /// Supplies the "Blob:Container" name used for every blob call and the "Slot" suffix
        /// appended to the queue name.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly ICosmosDbService<ContactBot> _contactBotRepository;
        private readonly ICosmosDbService<BuiltDocument> _documentRepository;
        private readonly IPromptServices _promptServices;
        private readonly IQueueService _queueService;

        public BuiltDocumentServices(ICosmosDbService<BuiltDocument> documentRepository,
            IBlobService blobService,
            IQueueService queueService,
            IPromptServices promptServices,
            ICosmosDbService<ContactBot> contactBotRepository,
            IConfiguration configuration)
        {
            _documentRepository = documentRepository;
            _blobService = blobService;
            _queueService = queueService;
            _promptServices = promptServices;
            _contactBotRepository = contactBotRepository;
            _configuration = configuration;
        }

        /// <summary>
        /// Returns null when the blob upload reports false; the record is created only after a
        /// successful upload, and the queue message only after the record exists. Invalid base64
        /// makes Convert.FromBase64String throw before anything is stored.
        /// </summary>
        public async Task<BuiltDocument> Create(BuiltDocument document, string base64TemplateContent)
        {
            document.Id = System.Guid.NewGuid();
            // The partition key is the id as a string, so each document sits in its own partition.
            document.PartitionKey = document.Id.ToString();
            // CreatedAt must be set before GetFileUploadPath is called below, because the date
            // folders of the blob path come from it.
            document.CreatedAt = DateTime.UtcNow;
            document.ChangedAt = DateTime.UtcNow;
            document.Date = DateTime.UtcNow;

            var saved = await _blobService.Upload(_configuration["Blob:Container"],
                GetFileUploadPath(document) ?? throw new InvalidOperationException(),
                Convert.FromBase64String(base64TemplateContent));

            if (saved)
            {
                var created = (await _documentRepository.CreateItemAsync(document)).Resource;
                // The queue name is the fixed prefix plus the configured Slot; if Slot is unset,
                // C# string concatenation treats the null as empty and only the prefix is used.
                _queueService.Send(document.Id.ToString(), "guru-ondocumentbuild" + _configuration["Slot"]);
                return created;
            }

            return null;
        }

        public async Task<List<BuiltDocument>> GetAll(Guid tenantId)
        {
            // Soft-deleted documents are excluded, and only the given tenant's documents are
            // returned.
            return await _documentRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId);
        }

        /// <summary>
        /// Marks the record with Status 1 and saves it before reading the result blob, then returns
        /// the record together with the result bytes.
        /// </summary>
        public async Task<Tuple<BuiltDocument, byte[]>> GetBuiltDocument(Guid id)
        {
            var document = await Get(id);
            document.Status = 1;
            await _documentRepository.UpsertItemAsync(document);
            var docBytes = await _blobService.GetBytes(_configuration["Blob:Container"],
                GetFileUploadPath(document) + "_result.docx");
            return new Tuple<BuiltDocument, byte[]>(document, docBytes);
        }


        /// <summary>
        /// Returns the result of SaveResult, which is the success flag of the result upload.
        /// </summary>
        public async Task<bool> BuiltDocument(Guid id)
        {
            var templateResult = await GetTemplate(id);
            var template = templateResult.Item2;
            var documentTemplate = templateResult.Item1;
            // ContactBotId is matched both as the string partition key and as the id, so the
            // lookup is confined to one partition.
            var contactBot = await _contactBotRepository.FirstOrDefaultAsync(x =>
                x.PartitionKey == documentTemplate.ContactBotId
                .ToString() &&
                x.Id == documentTemplate.ContactBotId);

            // A MemoryStream built over a byte array cannot grow, so the template is copied into
            // an expandable stream before being opened for editing.
            using var output = new MemoryStream();
            using var stream = new MemoryStream(template);
            await stream.CopyToAsync(output);
            // The package is opened writable with AutoSave, and markup compatibility content in
            // all parts is processed against Office 2016.
            using (var document = WordprocessingDocument.Open(output, true,
                       new OpenSettings()
                       {
                           AutoSave = true,
                           MarkupCompatibilityProcessSettings = new MarkupCompatibilityProcessSettings(
                               MarkupCompatibilityProcessMode.ProcessAllParts,
                               DocumentFormat.OpenXml.FileFormatVersions.Office2016)
                       }))
            {
                var documentPart = document.MainDocumentPart;
                var commentsPart = documentPart.WordprocessingCommentsPart;

                // A template with no comments part is stored unchanged as the result.
                if (commentsPart == null)
                {
                    return await SaveResult(id, template, contactBot);
                }

                // Comments are only collected here and removed after the loop, so the comment
                // collection is not changed while it is being enumerated.
                var forDelete = new List<DocumentFormat.OpenXml.Wordprocessing.Comment>();
                foreach (var comment in commentsPart.Comments.Elements<DocumentFormat.OpenXml.Wordprocessing.Comment>())
                {
                    Console.WriteLine("comentario:" + comment.InnerText);
                    var annotation = comment.InnerText;

                    var commentId = comment.Id.Value;

                    // Start and end markers are paired to the comment by its id; the first match
                    // of each is used.
                    var commentStart = documentPart.Document.Descendants<DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart>()
                        .FirstOrDefault(crs => crs.Id.Value == commentId);

                    var commentEnd = documentPart.Document.Descendants<DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd>()
                        .FirstOrDefault(cre => cre.Id.Value == commentId);

                    // Null when the start marker is missing, in which case neither branch below
                    // changes anything.
                    var parentParagraph = commentStart?.Ancestors<DocumentFormat.OpenXml.Wordprocessing.Paragraph>()
                        .FirstOrDefault();
                    // This check is case-sensitive, unlike the "@renvedex" check in the other
                    // branch, which lowercases the run text.
                    if (annotation.Contains("@eyguru"))
                    {
                        if (commentStart != null && commentEnd != null)
                        {
                            // Descendants walks the document in order, so this gathers every node
                            // strictly between the two markers, containers and their children
                            // alike. Example: start, run R holding text "a", end yields [R, R's
                            // children], and the context below becomes "a".
                            var commentTextElements = documentPart.Document.Descendants()
                                .SkipWhile(e => e != commentStart)
                                .Skip(1)
                                .TakeWhile(e => e != commentEnd)
                                .ToList();

                            var validTextElements = commentTextElements.OfType<DocumentFormat.OpenXml.Wordprocessing.Text>();

                            var content = string.Join("", validTextElements.Select(t => t.Text));
                            // The tag is stripped from the comment text, and the enclosed text is
                            // appended after ", contexto:" as context for the question.
                            var prompt = comment.InnerText.Replace("@eyguru", "") + ", contexto:" + content;
                            Console.WriteLine("Pregunta al GPT: "+ prompt);
                            var answer = await _promptServices.AnswerPrompt(new PromptRequest()
                            {
                                ContactBotId = documentTemplate.ContactBotId,
                                MessageId = Guid.Empty,
                                Messages = new List<ChatMsg>(),
                                Playground = false,
                                Prompt = prompt,
                                UserName = documentTemplate.Author,
                                Source = "Built Document",
                            });
                            // The answer is stripped to plain text, and the words in
                            // StaticConfiguration.ReplaceTags are passed to ReplaceWords with
                            // Environment.NewLine.
                            var result = HtmlStringManager.CleanSummary(answer);
                            result = HtmlStringManager.ExtractTextFromHtml(result);
                            result = result.ReplaceWords(StaticConfiguration.ReplaceTags, Environment.NewLine);

                            // The enclosed content is removed so the answer takes its place.
                            foreach (var element in commentTextElements.ToList())
                            {
                                element.Remove();
                            }

                            var newRun = new DocumentFormat.OpenXml.Wordprocessing.Run();
                            var runProperties = new DocumentFormat.OpenXml.Wordprocessing.RunProperties();
                            var highlight = new DocumentFormat.OpenXml.Wordprocessing.Highlight() { Val = DocumentFormat.OpenXml.Wordprocessing.HighlightColorValues.Yellow };
                            runProperties.Append(highlight);
                            newRun.Append(runProperties);
                            newRun.Append(new DocumentFormat.OpenXml.Wordprocessing.Text(result));
                            // This insert must come before RemoveCommentElements, because the
                            // start marker is the anchor and is detached there.
                            commentStart.InsertAfterSelf(newRun);

                            RemoveCommentElements(parentParagraph, commentId, forDelete, comment);
                            commentTextElements = null;

                        }
                    }
                    else
                    {
                        // Comments without the first tag act only on their anchor paragraph,
                        // looking for a run that holds "@renvedex".
                        if (parentParagraph != null)
                        {
                            var runs = parentParagraph.Elements<DocumentFormat.OpenXml.Wordprocessing.Run>().ToArray();
                            var count = runs.Count();
                            for (int i = 0; i < count; i++)
                            {
                                var text = runs[i].InnerText;
                                // The second condition handles the tag split across two runs.
                                // Example: runs "@" and "Renvedex x" at i = 0 match, and both runs
                                // lose their text.
                                if (text.ToLower().Contains("@renvedex") || (text == "@" && i+1 < count &&
                                    runs[i+1].InnerText.ToLower().Contains("renvedex")))
                                {
                                    // Only Text children are removed, so the run keeps its
                                    // properties and the answer appended below takes on that
                                    // formatting; the whole run text is replaced, not just the
                                    // tag.
                                    runs[i].RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Text>();
                                    if (!text.ToLower().Contains("@renvedex"))
                                    {
                                        runs[i+1].RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Text>();
                                    }

                                    // Unlike the tagged branch, the full comment text is sent as
                                    // the prompt with no surrounding context.
                                    var prompt = comment.InnerText;
                                    var answer = await _promptServices.AnswerPrompt(new PromptRequest()
                                    {
                                        ContactBotId = documentTemplate.ContactBotId,
                                        MessageId = Guid.Empty,
                                        Messages = new List<ChatMsg>(),
                                        Playground = false,
                                        Prompt = prompt,
                                        UserName = documentTemplate.Author,
                                        Source = "Built Document",
                                    });
                                    var result = HtmlStringManager.CleanSummary(answer);
                                    result = HtmlStringManager.ExtractTextFromHtml(result);
                                    result = result.ReplaceWords(StaticConfiguration.ReplaceTags, Environment.NewLine);
                                    runs[i].AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Text(result));
                                    RemoveCommentElements(parentParagraph, commentId, forDelete, comment);

                                    // Only the first matching run in the paragraph is replaced for
                                    // each comment.
                                    break;
                                }

                            }
                            runs = null;
                            
                        }
                    }
                    parentParagraph = null;
                }

                foreach (var commentToRemove in forDelete)
                {
                    commentToRemove.Remove();
                }

                // The main part is saved first and then the package, so the clone below contains
                // every edit.
                documentPart.Document.Save();
                document.Save();

                // Convert the File object into a stream
                using var fileStream = new MemoryStream();
                // Cloning writes the whole package to a fresh stream, whose bytes become the
                // stored result.
                document.Clone(fileStream, true, new OpenSettings()
                {
                    AutoSave = true
                });

                // Convert the stream object into a byte array
                var documentBytes = fileStream.ToArray();
                return await SaveResult(id, documentBytes, contactBot);
            }
        }

        /// <summary>
        /// The query filters on Id alone, without a partition key.
        /// </summary>
        public async Task<BuiltDocument> Get(Guid id)
        {
            return await _documentRepository.FirstOrDefaultAsync(x => x.Id == id);
        }

        /// <summary>
        /// A soft delete that sets Deleted and ChangedAt, which keeps the record out of GetAll. Any
        /// exception, including one raised on a missing document, is swallowed and reported as
        /// false.
        /// </summary>
        public async Task<bool> Delete(Guid id)
        {
            try
            {
                var document = await Get(id);
                document.Deleted = true;
                document.ChangedAt = DateTime.UtcNow;
                await _documentRepository.UpsertItemAsync(document);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// The template is read from the base path without a suffix, as Create uploaded it.
        /// </summary>
        private async Task<Tuple<BuiltDocument, byte[]>> GetTemplate(Guid id)
        {
            var document = await Get(id);
            var template = await _blobService.GetBytes(_configuration["Blob:Container"],
                GetFileUploadPath(document));

            return new Tuple<BuiltDocument, byte[]>(document, template);
        }

        /// <summary>
        /// The record is re-read, given Status 1 and the bot's name, and saved before the result
        /// upload, whose success flag is returned.
        /// </summary>
        private async Task<bool> SaveResult(Guid id, byte[] result, ContactBot bot)
        {
            var document = await Get(id);
            document.Status = 1;
            document.ContactBotName = bot.Name;
            await _documentRepository.UpsertItemAsync(document);
            return await _blobService.Upload(_configuration["Blob:Container"],
                GetFileUploadPath(document) + "_result.docx",
                result);
        }

        /// <summary>
        /// The month and day are not zero-padded. Example: bot B, document D, created on day 5 of
        /// month 3 of year Y gives "documents/B/Y/3/5/D".
        /// </summary>
        private static string GetFileUploadPath(BuiltDocument document)
        {
            // documents/
            // [ContactBotId]/
            // [Año del upload]/
            // [Mes del upload]/
            // [Día del upload]/
            // [FileId]
            return $"documents/{document.ContactBotId}/{document.CreatedAt.Year}/{document.CreatedAt.Month}/" +
                   $"{document.CreatedAt.Day}/{document.Id.ToString()}";
        }
        
        /// <summary>
        /// Removes the range start, range end and reference that carry the comment id, searching
        /// only inside the given paragraph, and queues the comment itself for removal by the caller
        /// after its loop ends.
        /// </summary>
        private void RemoveCommentElements(
            DocumentFormat.OpenXml.Wordprocessing.Paragraph? parentParagraph,
            string? commentId,
            List<DocumentFormat.OpenXml.Wordprocessing.Comment> forDelete,
            DocumentFormat.OpenXml.Wordprocessing.Comment? comment)
        {
            foreach (var commentRangeStart in parentParagraph.Descendants<DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart>()
                         .Where(crs => crs.Id.Value == commentId))
            {
                commentRangeStart.Remove();
            }

            foreach (var commentRangeEnd in parentParagraph.Descendants<DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd>()
                         .Where(cre => cre.Id.Value == commentId))
            {
                commentRangeEnd.Remove();
            }

            foreach (var commentReference in parentParagraph.Descendants<DocumentFormat.OpenXml.Wordprocessing.CommentReference>()
                         .Where(cr => cr.Id.Value == commentId))
            {
                commentReference.Remove();
            }

            forDelete.Add(comment);
        }
    }
}
