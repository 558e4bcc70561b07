/*
 * Stores uploaded file chunks. Each chunk's bytes go to a blob, and its metadata goes to a Cosmos
 * DB item whose partition key is its own id. Chunks that share a FileIdentifier form one file, and
 * ProcessUnion reads them back in ChunkNumber order and joins their bytes. GetFileUploadPath
 * builds every blob path from ContactBotId, CreatedAt, FileIdentifier, Id and Extension. Create,
 * GetFile, DeleteFile and DeleteChunks all rely on those fields keeping the values set at
 * creation.
 */
using System.Linq.Expressions;
using Microsoft.Extensions.Configuration;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application
{

    public class FileUploadChunkServices : IFileUploadChunkServices
    {
        private readonly IBlobService _blobService;
        private readonly IConfiguration _configuration;
        private readonly ICosmosDbService<FileUploadChunk> _fileUploadChunkRepository;
        private IQueueService _queueService;

        public FileUploadChunkServices(IBlobService blobService, ICosmosDbService<FileUploadChunk> fileUploadRepository, IConfiguration configuration, IQueueService queueService)
        {
            _blobService = blobService;
            _fileUploadChunkRepository = fileUploadRepository;
            _configuration = configuration;
            _queueService = queueService;
        }

        public async Task<FileUploadChunk> Create(FileUploadChunk fileUpload, byte[] file)
        {
            // Each accepted extension has its dots removed and is lowercased before the compare,
            // so an entry ".PDF" matches an Extension of "pdf" or "Pdf". A null Extension matches
            // no entry and is rejected.
            if (StaticConfiguration.AcceptedFilesExtensions.Any(x => x.Replace(".", "").ToLower().Equals(fileUpload.Extension?.ToLower())) == false)
            {
                throw new Exception("File Content not allowed");
            }

            // Id and PartitionKey hold the same value, which is why later reads pass both id and
            // id.ToString().
            fileUpload.Id = Guid.NewGuid();
            fileUpload.PartitionKey = fileUpload.Id.ToString();
            // CreatedAt must be set before the upload because GetFileUploadPath puts its year,
            // month and day into the blob path.
            fileUpload.CreatedAt = DateTime.UtcNow;
            fileUpload.ChangedAt = DateTime.UtcNow;
            // Lowercasing here makes the stored extension match the one used in the blob name.
            fileUpload.Extension = fileUpload.Extension.ToLower();

            // The blob is written before the metadata item, so if the upload throws, no item is
            // created.
            await _blobService.Upload(_configuration["Blob:Container"], GetFileUploadPath(fileUpload) ?? throw new InvalidOperationException(), file);

            var result = await _fileUploadChunkRepository.CreateItemAsync(fileUpload);
            return result.Resource;
        }

        public async Task<bool> Delete(Guid id)
        {
            // Removes only the metadata item; blobs are removed through DeleteFile or
            // DeleteChunks.
            await _fileUploadChunkRepository.DeleteItemAsync(id, id.ToString());
            return true;
        }

        public async Task<FileUploadChunk> Update(FileUploadChunk file)
        {
            file.ChangedAt = DateTime.UtcNow;
            // An upsert creates the item if no item with that id exists.
            var result = await _fileUploadChunkRepository.UpsertItemAsync(file);
            return result;
        }
        #region Get Methods
        public async Task<List<FileUploadChunk>> Get(Guid contactBotId)
        {
            return await _fileUploadChunkRepository.GetItemsAsync(x => x.ContactBotId == contactBotId);
        }

        public async Task<List<FileUploadChunk>> GetByFileIdentifier(Guid fileIdentifier)
        {
            return await _fileUploadChunkRepository.GetItemsAsync(x => x.FileIdentifier == fileIdentifier);
        }

        public async Task<FileUploadChunk> GetById(Guid guid)
        {
            // The partition key equals the id string, as set in Create.
            return await _fileUploadChunkRepository.GetItemAsync(guid, guid.ToString());
        }

        #endregion

        #region Blob Storage

        public async Task<byte[]> GetFile(Guid id)
        {
            var fileUpload = await _fileUploadChunkRepository.GetItemAsync(id, id.ToString());
            var path = GetFileUploadPath(fileUpload);

            if (path != null)
            {
                var result = await _blobService.GetBytes(_configuration["Blob:Container"], path);

                return result;
            }
            else
                return null;
        }

        public async Task DeleteFile(Guid id)
        {
            var fileUpload = await _fileUploadChunkRepository.GetItemAsync(id, id.ToString());
            string? path = GetFileUploadPath(fileUpload);
            if (path != null)
            {
                _blobService.Delete(_configuration["Blob:Container"], path);
            }
        }

        public async Task DeleteChunks(Guid fileIdentifierId)
        { 
            // Removes the blob of every chunk that carries this FileIdentifier; the metadata items
            // stay.
            var chunks = await GetByFileIdentifier(fileIdentifierId);
            foreach (var chunk in chunks)
            {
                string? path = GetFileUploadPath(chunk);
                if (path != null)
                {
                    _blobService.Delete(_configuration["Blob:Container"], path);
                }
            }
        }

        public async Task<Tuple<FileUploadChunk, byte[]>?> ProcessUnion(Guid fileIdentifier)
        {
            var chunks = await GetByFileIdentifier(fileIdentifier);
            // Starts empty, and each chunk is appended in ChunkNumber order: chunks stored as 2,
            // 0, 1 are joined as 0, 1, 2. Every Concat copies the whole buffer so far.
            byte[] fullFileData = new byte[0];
            foreach (var chunk in chunks.OrderBy(x => x.ChunkNumber))
            {
                var fileResult = await GetFile(chunk.Id);
                // Concatenate the byte arrays
                fullFileData = fullFileData.Concat(fileResult).ToArray();
               
            }
            // The returned metadata is the chunk flagged IsFinalChunk, or null if none is flagged.
            // With no chunks the byte array stays empty.
            return Tuple.Create(chunks.FirstOrDefault(x => x.IsFinalChunk), fullFileData);
                
        }

        public async Task<int> ChunkCount(Guid fileIdentifier)
        {
            var count = await _fileUploadChunkRepository.CountItemsAsync(x => x.FileIdentifier == fileIdentifier);
            return count;
        }

        #endregion

        public string GetFileUploadPath(FileUploadChunk fileUpload)
        {
            
            // Month and day are not zero-padded, so March appears as 3. The
            // chunks/{FileIdentifier} segment keeps all pieces of one file in the same folder.
            return $"files/{fileUpload.ContactBotId}/{fileUpload.CreatedAt.Year}/{fileUpload.CreatedAt.Month}/{fileUpload.CreatedAt.Day}/chunks/{fileUpload.FileIdentifier}/{fileUpload.Id}.{fileUpload.Extension}";

        }
    }
}
