/*
 * Manages whole uploaded documents. Create checks the extension, stamps id and timestamps, and
 * decodes base64 content. For a PDF page range it keeps the original and trims the copy, then
 * uploads the blob, stores the Cosmos item and queues the id for downstream handlers. Delete and
 * UpdatePublish only change flags on the item and send the id to a queue whose name ends with the
 * configured Slot. Most reads skip items marked Deleted. Blob paths come from ContactBotId,
 * CreatedAt, Id and Extension, so these must keep their creation values.
 */
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application
{

    public class FileUploadServices : IFileUploadServices
    {
        private readonly IBlobService _blobService;
        private readonly IConfiguration _configuration;
        private readonly ICosmosDbService<FileUpload> _fileUploadRepository;
        private IQueueService _queueService;

        public FileUploadServices(IBlobService blobService, ICosmosDbService<FileUpload> fileUploadRepository, IConfiguration configuration, IQueueService queueService)
        {
            _blobService = blobService;
            _fileUploadRepository = fileUploadRepository;
            _configuration = configuration;
            _queueService = queueService;
        }

        public async Task<FileUpload> Create(FileUpload fileUpload, string fileContent)
        {
            // Dots are stripped and case ignored, so an accepted ".PDF" matches "pdf". A null
            // Extension is rejected.
            if (StaticConfiguration.AcceptedFilesExtensions.Any(x => x.Replace(".", "").ToLower().Equals(fileUpload.Extension?.ToLower())) == false)
            {
                throw new Exception("File Content not allowed");
            }

            // Id doubles as partition key; CreatedAt must be set before any path is built because
            // the path holds its date parts.
            fileUpload.Id = Guid.NewGuid();
            fileUpload.PartitionKey = fileUpload.Id.ToString();
            fileUpload.CreatedAt = DateTime.UtcNow;
            fileUpload.ChangedAt = DateTime.UtcNow;
            fileUpload.Extension = fileUpload.Extension.ToLower();

            // Invalid base64 throws here, before anything is written to storage.
            var fileBytes = Convert.FromBase64String(fileContent);

            // Splitting runs only when both pages are positive and ReadAllDocument is false.
            // InitPage 3 and LastPage 5 keep pages 3 to 5, while InitPage 0 keeps the whole file.
            if (fileUpload.InitPage > 0 && fileUpload.LastPage > 0 && !fileUpload.ReadAllDocument)
            {
                //Save original File 
                await _blobService.Upload(_configuration["Blob:Container"], GetFileUploadOriginalPath(fileUpload) ?? throw new InvalidOperationException(), fileBytes);
                     
                //Split the file only to the selected pages 
                fileBytes = HandleSplitbyRange(fileBytes, fileUpload.InitPage, fileUpload.LastPage);

                // Records that the stored main blob holds only the selected pages; the full file
                // sits under the original path.
                fileUpload.SpliteRangePageCompleted = true;
            }

            return await HandleCreateAndSave(fileUpload, fileBytes);

        }


        private async Task<FileUpload> HandleCreateAndSave(FileUpload fileUpload, byte[] fileBytes)
        {
            // Upload returns a flag, and the item is created and the message queued only when it
            // is true. Otherwise an exception is thrown and no item exists.
            if (await _blobService.Upload(_configuration["Blob:Container"], GetFileUploadPath(fileUpload) ?? throw new InvalidOperationException(), fileBytes))
            {
                var result = await _fileUploadRepository.CreateItemAsync(fileUpload);

                // The queue name is the fixed prefix plus the Slot setting, so a Slot of "-dev"
                // gives "guru-onchatuploadfile-dev". The message body is the new item's id.
                _queueService.Send(result.Resource.Id.ToString(), $"guru-onchatuploadfile{_configuration["Slot"]}");
                return result.Resource;
            }
            else
                throw new Exception("File was not saved in storage");
        }

        /// <summary>
        /// Opens the PDF with PdfSharp in import mode so its pages can be copied into a new
        /// document.
        /// </summary>
        public static byte[] HandleSplitbyRange(byte[] pdfBytes, int startPage, int endPage)
        {
            using (var sourceStream = new MemoryStream(pdfBytes))
            {
                using (var sourceDocument = PdfSharp.Pdf.IO.PdfReader.Open(sourceStream, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                {
                    // Determine exact range (ensuring order)
                    int start = Math.Min(startPage, endPage);
                    // A reversed range is swapped: 5 and 2 become start 2, end 5.
                    int end = Math.Max(startPage, endPage);

                    // Validate range
                    if (start < 1 || start > sourceDocument.PageCount ||
                        end < 1 || end > sourceDocument.PageCount)
                    {
                        // Both ends must fall within 1 to PageCount; otherwise an
                        // ArgumentException is raised and nothing is saved.
                        throw new ArgumentException("Invalid page range.");
                    }

                    using (var targetStream = new MemoryStream())
                    {
                        var newDocument = new PdfSharp.Pdf.PdfDocument();

                        // Add pages
                        for (int i = start - 1; i < end; i++)
                        {
                            // Page numbers are 1-based and the Pages index is 0-based, so pages 2
                            // to 5 copy indices 1 to 4, four pages.
                            newDocument.AddPage(sourceDocument.Pages[i]);
                        }

                        // Save the new document to a byte array
                        newDocument.Save(targetStream);
                        return targetStream.ToArray();
                    }
                }
            }
        }

        public async Task<bool> Delete(Guid id)
        {
            var fileUpload = await GetById(id);
            // A soft delete: the item stays with Deleted set, the blob is untouched, and the
            // queued id lets other handlers react.
            fileUpload.Deleted = true;
            fileUpload.ChangedAt = DateTime.UtcNow;
            await _fileUploadRepository.UpsertItemAsync(fileUpload);
            _queueService.Send(id.ToString(), $"guru-ondeletefile{_configuration["Slot"]}");
            return true;
        }

        public async Task<FileUpload> Update(FileUpload file)
        {
            file.ChangedAt = DateTime.UtcNow;
            var result = await _fileUploadRepository.UpsertItemAsync(file);
            return result;
        }
        #region Get Methods
        public async Task<List<FileUpload>> Get(Guid contactBotId, bool includeDeleted = false)
        {
            // By default deleted items are excluded; passing true returns them as well.
            if (includeDeleted is false)
                return await _fileUploadRepository.GetItemsAsync(x => x.ContactBotId == contactBotId && !x.Deleted);
            else
                return await _fileUploadRepository.GetItemsAsync(x => x.ContactBotId == contactBotId);
        }

        public async Task<List<FileUpload>> Get(Guid contactBotId, int take)
        {
            // Returns up to take newest items by CreatedAt, skipping none.
            CosmosDbResult<FileUpload> data = await _fileUploadRepository.GetItemsAsync(x => x.ContactBotId == contactBotId && !x.Deleted, take, 0, OrderType.Descending, x => x.CreatedAt);
            return data.Items;
        }
        public async Task<Tuple<int, List<FileUpload>>?> Get(TablePaginationState state)
        {
            // SortLabel is used only if it looks like an identifier; otherwise no sort is passed.
            // The direction name loses "ending" and is uppercased, so Ascending becomes "ASC" and
            // Descending "DESC".
            string sortLabel = string.IsNullOrEmpty(state.SortLabel) || !Regex.IsMatch(state.SortLabel, "^[A-Za-z_][A-Za-z0-9_]*$") ? "" : $"{state.SortLabel} {state.SortDirection.ToString().Replace("ending", "").ToUpper()}";

            // Skip is Page times PageSize, so pages are zero-based: Page 2 with PageSize 10 skips
            // 20. An empty search matches all; otherwise FileName or Author must contain the text.
            var data = await _fileUploadRepository.GetItemsAsync(x => x.ContactBotId == state.ContactBotId && x.Deleted == false && (string.IsNullOrEmpty(state.SearchText) || x.FileName.Contains(state.SearchText) || x.Author.Contains(state.SearchText)), state.PageSize, state.Page * state.PageSize, OrderType.NonOrdered, null, sortLabel);
            // The count uses the same filter without paging, so it gives the total number of
            // matches for the pager.
            return Tuple.Create(await _fileUploadRepository.CountItemsAsync(x => x.ContactBotId == state.ContactBotId && x.Deleted == false && (string.IsNullOrEmpty(state.SearchText) || x.FileName.Contains(state.SearchText) || x.Author.Contains(state.SearchText))), data.Items);
        }

        public async Task<FileUpload?> GetById(Guid guid)
        {
            return await _fileUploadRepository.GetItemAsync(guid, guid.ToString());
        }

        public async Task<FileUpload?> GetByExternalId(Guid externalId)
        {
            // Looks up by ExternalId among non-deleted items only.
            var value = await _fileUploadRepository.FirstOrDefaultAsync(x => x.Deleted == false && x.ExternalId == externalId);
            return value;
        }
        #endregion

        #region Blob Storage

        public async Task<Tuple<FileUpload, byte[]>> GetFile(Guid id, bool metadata = false)
        {
            var fileUpload = await _fileUploadRepository.GetItemAsync(id, id.ToString());
            var path = GetFileUploadPath(fileUpload);

            if (path != null)
            {
                if(metadata)
                {
                    // If you have Metadata the file will be stored here 
                    path += "_metadata.txt";
                }
                var fileResult = await _blobService.GetBytes(_configuration["Blob:Container"], path);

                return Tuple.Create(fileUpload, fileResult);
            }
            else
                return null;
        }

        public async Task<List<Tuple<FileUpload, byte[]>>> GetFiles(IEnumerable<Guid> fileIds, bool metadata = false)
        {
            List<Tuple<FileUpload, byte[]>> result = new List<Tuple<FileUpload, byte[]>>();
            foreach (var fileId in fileIds)
            {
                result.Add( await GetFile(fileId, metadata) );
            }
            // Entries for which GetFile returned null are dropped from the result.
            return result.Where(x => x != null).ToList();
        }
        public async Task<List<FileUpload>> GetAllFiles()
        {
            // Returns non-deleted items across every ContactBotId.
            var files = await _fileUploadRepository.GetItemsAsync(x => !x.Deleted);
            return files;
        }

        public async Task UpdatePublish(Guid id, bool publish)
        {
            var fileUpload = await GetById(id);
            // Live holds the publish state; the queued id tells downstream handlers to apply it.
            fileUpload.Live = publish;
            fileUpload.ChangedAt = DateTime.UtcNow;
            await _fileUploadRepository.UpsertItemAsync(fileUpload);
            _queueService.Send(id.ToString(), $"guru-onchangefilepublish{_configuration["Slot"]}");
        }
        #endregion

        public string GetFileUploadPath(FileUpload fileUpload)
        {
            // Differs from the original path only by the missing "original" segment, so a trimmed
            // file and its untrimmed source can coexist.
            return $"files/{fileUpload.ContactBotId}/{fileUpload.CreatedAt.Year}/{fileUpload.CreatedAt.Month}/{fileUpload.CreatedAt.Day}/{fileUpload.Id.ToString()}.{fileUpload.Extension}";
        }

        public string GetFileUploadOriginalPath(FileUpload fileUpload)
        {
            return $"files/{fileUpload.ContactBotId}/{fileUpload.CreatedAt.Year}/{fileUpload.CreatedAt.Month}/{fileUpload.CreatedAt.Day}/original/{fileUpload.Id.ToString()}.{fileUpload.Extension}";
        }

        public async Task<double> GetTotalDocumentsSize(Guid contactBotId)
        {
            var files = await _fileUploadRepository.GetItemsAsync(x => x.ContactBotId == contactBotId && !x.Deleted);
            double totalSize = 0;
            foreach (var file in files)
            {
                // 1048576 is 1024 times 1024 bytes, so a Size of 2097152 adds 2.0 MB.
                totalSize += file.Size / 1048576.0;  // Convert bytes in MB
            }
            return totalSize;
        }
    }
}
