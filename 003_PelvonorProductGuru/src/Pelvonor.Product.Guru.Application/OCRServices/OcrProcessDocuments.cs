/*
 * Indexes one uploaded file for search: ProcessDocument loads the upload record, extracts text
 * through the parser chosen by file extension, embeds and writes per-page records to the search
 * index, then stores status and block count back on the record. Extraction results are cached as
 * JSON in blob storage beside the original file, so a rerun with a non-empty cache skips download
 * and parsing. The same FileUpload object is mutated along the way and saved twice, once to flag
 * Indexing and once at the end, with a SignalR notification after each save. Earlier index entries
 * for the file are deleted before the new ones are merged in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Azure;
using Azure.AI.OpenAI;
using Azure.Search.Documents;
using Azure.Search.Documents.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.OCR;

namespace Pelvonor.Product.Guru.Application.OCRServices
{
    public class OcrProcessDocuments : IOcrProcessDocuments
    {
        private readonly IBlobService _blobService;
        private readonly IFileUploadServices _fileUploadServices;
        /// <summary>
        /// Client connection to a SignalR hub; SendUpdateToSignalR starts it on demand rather than
        /// the constructor.
        /// </summary>
        private readonly HubConnection _hubContext;
        private readonly IPdfDocumentServices _pdfDocumentServices;
        private readonly IPowerPointDocumentServices _powerPointDocumentServices;
        private readonly ISearchService<DataIndex> _searchService;
        private readonly IWordDocumentServices _wordDocumentServices;
        private readonly IBotServices _botServices;
        private readonly IConfiguration _configuration;
        private readonly ICsvDocumentServices _csvDocumentServices;
        private readonly IXlsxDocumentServices _xlsxDocumentServices;
        private readonly ICsDocumentServices _csDocumentServices;
        private readonly IOpenAiMultiConnectionServices _openAiMultiConnectionServices;
        private readonly ITextDocumentServices _textDocumentServices;

        public OcrProcessDocuments(IFileUploadServices fileUploadServices,
            IBlobService blobService,
            ISearchService<DataIndex> searchService,
            IPowerPointDocumentServices powerPointDocumentServices,
            IWordDocumentServices wordDocumentServices,
            IPdfDocumentServices pdfDocumentServices,
            IBotServices botServices,
            IConfiguration configuration,
            ICsvDocumentServices csvDocumentServices,
            IXlsxDocumentServices xlsxDocumentServices,
            ICsDocumentServices csDocumentServices,
            ITextDocumentServices textDocumentServices,
            IOpenAiMultiConnectionServices openAiMultiConnectionServices,
            HubConnection hubContext)
        {
            _fileUploadServices = fileUploadServices;
            _blobService = blobService;
            _searchService = searchService;
            _powerPointDocumentServices = powerPointDocumentServices;
            _wordDocumentServices = wordDocumentServices;
            _pdfDocumentServices = pdfDocumentServices;
            _botServices = botServices;
            _configuration = configuration;
            _csvDocumentServices = csvDocumentServices;
            _xlsxDocumentServices = xlsxDocumentServices;
            _csDocumentServices = csDocumentServices;
            _textDocumentServices = textDocumentServices;
            _openAiMultiConnectionServices = openAiMultiConnectionServices;
            _hubContext = hubContext;
        }

        public async Task ProcessDocument(Guid idFile, bool forceReindex = false)
        {
            var doc = await _fileUploadServices.GetById(idFile);
            if (doc == null)
                return;
            // Skips deleted files and ones already processed and not mid-indexing; forceReindex
            // bypasses this whole check, so even a deleted record is reprocessed when forced.
            if (doc == null || doc.Deleted || (doc != null && !doc.Indexing && doc.Status == (int)FileStatus.Processed))
                if (forceReindex == false)
                    return;

            var bot = await _botServices.GetById(doc.ContactBotId);
            // Uploads whose bot has been deleted are removed instead of indexed.
            if (bot.Deleted)
            {
                await _fileUploadServices.Delete(idFile);
                return;
            }

            // A record already flagged Indexing, such as one left from an interrupted run, goes
            // straight to extraction without another save or notification.
            if (!doc.Indexing)
            {
                doc.Indexing = true;
                doc = await _fileUploadServices.Update(doc);

                await SendUpdateToSignalR(doc.ContactBotId);
            }

            var content = await RunOcrByFileType(doc);
            await IndexContent(content, doc);

            doc.IndexVersion = 2;
            doc.Status = (int)FileStatus.Processed;
            doc.Indexing = false;
            // BlockCount counts extraction blocks, not index records: a CSV of 10 rows gives 10
            // blocks but one page record.
            doc.BlockCount = content.Blocks.Count;
            // The checksum saved is the one carried on the extraction result, replacing the value
            // RunOcrByFileType may have put on doc.
            doc.CheckSum = content.CheckSum;
            await _fileUploadServices.Update(doc);
            await SendUpdateToSignalR(doc.ContactBotId);
        }

        private static string GetSHA256Checksum(byte[] inputData)
        {
            using (var stream = new MemoryStream(inputData))
            {
                stream.Seek(0, SeekOrigin.Begin);
                
                using (var sha = SHA256.Create())
                {
                    var checksum = sha.ComputeHash(stream);
                    // Produces lowercase hex without separators: bytes AB 01 format as "AB-01" and
                    // end as "ab01", so a SHA-256 digest becomes 64 characters.
                    string stringHash = BitConverter.ToString(checksum).Replace("-", "").ToLowerInvariant();
                    return stringHash;
                }
            }
        }

        private async Task<OcrResult> RunOcrByFileType(FileUpload doc)
        {
            // The cache sits beside the upload: a path ending in id.pdf gets id.pdf_metadata.txt.
            var resultBlobPath = GetFileUploadPath(doc) + "_metadata.txt";
            
            if (_blobService.Exists(_configuration["Blob:Container"], resultBlobPath))
            {
                var loadOcrDataText = await _blobService.GetText(_configuration["Blob:Container"], resultBlobPath);
                var ocrObject = JsonConvert.DeserializeObject<OcrResult>(loadOcrDataText);
                // A cached result with no blocks is ignored and extraction runs again, which also
                // covers files whose extension matched no parser.
                if (ocrObject.Blocks.Count > 0)
                    return ocrObject;
            }
            
            var bytes = await _blobService.GetBytes(_configuration["Blob:Container"], GetFileUploadPath(doc));
            // The checksum is only computed when the file is actually downloaded, not on a cache
            // hit.
            doc.CheckSum = GetSHA256Checksum(bytes);

            // The extension is lowercased before matching; PowerPoint, PDF and xlsx parsers take a
            // stream, the rest take raw bytes, and xml and txt share the text parser. Any other
            // extension yields an empty result.
            var result = doc.Extension.ToLower() switch
            {
                "ppt" or "pptx" => await _powerPointDocumentServices.Process(new MemoryStream(bytes), doc),
                "doc" or "docx" => await _wordDocumentServices.Process(bytes, doc),
                "pdf" => await _pdfDocumentServices.Process(new MemoryStream(bytes), doc),
                "csv" => await _csvDocumentServices.Process(bytes, doc),
                "cs" => await _csDocumentServices.Process(bytes, doc),
                "xml" => await _textDocumentServices.Process(bytes, doc),
                "txt" => await _textDocumentServices.Process(bytes, doc),
                "xlsx" => await _xlsxDocumentServices.Process(new MemoryStream(bytes), doc),
                _ => new OcrResult()
            };
            
            // The result is cached even when empty; the block check above makes such a cache entry
            // be skipped next time.
            await _blobService.Upload(_configuration["Blob:Container"], resultBlobPath, System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)));

            return result;
        }

        private Task<List<DataIndex>> ChunkContent(Dictionary<int, string> pagesContent, FileUpload doc,
            int chunkSize, int overlap)
        {
            var records = new List<DataIndex>();

            foreach (var content in pagesContent)
            {
                var chunks = content.Value.Trim().SplitTextByChunkSize(chunkSize, overlap);
                records.AddRange(chunks.Select(chunk => new DataIndex
                {
                    Page = content.Key,
                    Text = chunk,
                    ContactBotId = doc.ContactBotId.ToString(),
                    ContactBotName = doc.ContactBotName,
                    FileId = doc.Id.ToString(),
                    FileName = doc.FileName,
                    FullFileName = doc.FileName + "." + doc.Extension,
                    FileExtension = doc.Extension
                }));
            }

            return Task.FromResult(records);
        }

        private async Task SendUpdateToSignalR(Guid contactBotId)
        {
            //Send Update to signalR
            try
            {
                // Sends only when connected; a connection in a connecting or reconnecting state is
                // left alone and this update is dropped.
                if (_hubContext.State == HubConnectionState.Disconnected)
                    await _hubContext.StartAsync();

                if (_hubContext.State == HubConnectionState.Connected)
                    await _hubContext.SendAsync("FileWasUpdated", "id", contactBotId.ToString());
            }
            catch (Exception ex)
            {
                // Failures are written to the console and swallowed, so a notification problem
                // never aborts indexing.
                Console.WriteLine(ex);
            }
        }

        private string GetFileUploadPath(FileUpload fileUpload)
        {
            // Month and day are not zero-padded, so month 3 and day 5 give segments 3/5; the whole
            // path, extension included, is lowercased, and the same path is used both to read the
            // file and to place its extraction cache.
            return $"files/{fileUpload.ContactBotId}/{fileUpload.CreatedAt.Year}/{fileUpload.CreatedAt.Month}/{fileUpload.CreatedAt.Day}/{fileUpload.Id.ToString()}.{fileUpload.Extension}"
                .ToLower();
        }

        private async Task IndexContent(OcrResult ocrData, FileUpload doc)
        {
            var serviceData = _openAiMultiConnectionServices.GetEmbeddingsService(null);

            // Creates the index on first use so the search and delete below have a target.
            await _searchService.CreateIndexIfNotExists();

            //Deleting last version of data in index
            var searchFileData = await _searchService.SearchAsync("*", new SearchOptions
            {
                Filter = "FileId eq '" + doc.Id.ToString() + "'"
            });

            // Every existing record with this FileId is removed first, so pages that no longer
            // exist in the new extraction do not linger.
            if (searchFileData.Any())
            {
                await _searchService.DeleteDocument("Id",
                    searchFileData.Select(x => x.Document.Id.ToString()).ToList());
            }

            // One record per page: blocks sharing a Page are joined with spaces, so all CSV rows,
            // which sit on page 1, become one text.
            var ragData = ocrData.Blocks.GroupBy(x => x.Page).Select(blocks => new DataIndex
            {
                FileName = doc.FileName,
                FileId = doc.Id.ToString(),
                ContactBotId = doc.ContactBotId.ToString(),
                ContactBotName = doc.ContactBotName,
                Page = blocks.Key,
                Text = string.Join(" ", blocks.Select(block => block.Text)),
                FullFileName = doc.FileName + "." + doc.Extension,
                FileExtension = doc.Extension,
                Id = (doc.ContactBotId.ToString() + doc.Id.ToString() +
                      string.Join(" ", blocks.Select(block => block.Text)).ToGuid()).ToGuid().ToString()
            }).ToList();
            
            foreach (var data in ragData)
            {
                // A header naming the file and page is prepended so the embedded text and any
                // search hit carry their source.
                data.Text = ($"[File Document: {data.FileName}.{data.FileExtension}, PageOrBlock:{data.Page}] " + "\n" + data.Text);
                // Newlines get spaces around them, and literal "/n" sequences are treated as
                // newlines too: "a\nb" becomes "a \n b".
                data.Text = data.Text.Replace("\n", " \n ").Replace("/n", " \n ");

                //Embeddings 
                var response = await serviceData.Service.GetEmbeddingsAsync(new EmbeddingRequest()
                {
                    Options = new EmbeddingsOptions
                    {
                        DeploymentName = serviceData.EmbeddingsModel,
                        Input = { data.Text },
                        Dimensions = 1536
                    }
                });
                // One input text is sent, so only the first returned embedding is used; 1536
                // dimensions are requested for it.
                data.VectorText = response.Value.Data.FirstOrDefault().Embedding.ToArray().ToList();
                // Tags fall back to an empty list rather than null when the upload has none.
                if (doc.Tags != null && doc.Tags.Any())
                    data.Tags = doc.Tags.Select(x => x.Body).ToList();
                else
                    data.Tags = new List<string>();

                data.Id = data.id;
                data.Live = doc.Live;
            }

            // All page records are written in one batch after every embedding has been computed.
            await _searchService.MergeOrUploadDocument(ragData);
        }
    }
}
