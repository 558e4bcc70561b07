/*
 * Manages layout templates whose metadata lives in a Cosmos repository, partitioned by id, and
 * whose file bytes live in the blob container named by "Blob:Container". The blob path is rebuilt
 * from the record's country, tenant, creation date, id and extension. The content-carrying Create
 * checks the extension, uploads the blob, stores the record and then queues the new id for
 * processing. Delete only flags the record, and GetByTenant hides flagged ones.
 */
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Pelvonor.Product.Guru.Domain.Layouts;

namespace Pelvonor.Product.Guru.Application
{
    public class LayoutTemplateServices : ILayoutTemplateServices
    {
        private readonly ICosmosDbService<LayoutProcess> _layoutTemplateRepository;
        private readonly IBlobService _blobService;
        private IQueueService _queueService;
        private readonly IConfiguration _configuration;

        public LayoutTemplateServices(ICosmosDbService<LayoutProcess> layoutTemplateRepository,
            IConfiguration configuration, IBlobService blobService, IQueueService queueService)
        {
            _layoutTemplateRepository = layoutTemplateRepository;
            _configuration = configuration;
            _blobService = blobService;
            _queueService = queueService;
        }

        public async Task<LayoutProcess> Get(Guid id)
        {
            return await _layoutTemplateRepository.GetItemAsync(id, id.ToString());
        }

        /// <summary>
        /// Rebuilds the blob path from the stored record, so Country, TenantId, CreatedAt, Id and
        /// Extension must not change after upload or the file is no longer found.
        /// </summary>
        public async Task<Tuple<LayoutProcess, byte[]>> GetFile(Guid id)
        {
            var layout = await Get(id);
            var path = GetLayoutPath(layout);
            if (path != null)
            {
                var file = await _blobService.GetBytes(_configuration["Blob:Container"], path);

                return Tuple.Create(layout, file);
            }

            return null;
        }

        public async Task<IEnumerable<LayoutProcess>> GetByTenant(Guid tenantId)
        {
            var layouts = await _layoutTemplateRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId);
            return layouts;
        }

        /// <summary>
        /// Always assigns a fresh id, replacing any supplied one; no blob is written and nothing is
        /// queued.
        /// </summary>
        public async Task<LayoutProcess> Create(LayoutProcess process)
        {
            process.Id = Guid.NewGuid();
            process.PartitionKey = process.Id.ToString();
            process.CreatedAt = DateTime.UtcNow;
            process.ChangedAt = DateTime.UtcNow;
            var result = await _layoutTemplateRepository.CreateItemAsync(process);
            return result.Resource;
        }

        public async Task<LayoutProcess> Create(LayoutProcess process, string content)
        {
            // Comparison is case-insensitive, so "XLSX" passes and is stored lowercased below; a
            // null Extension throws here.
            if (process.Extension.ToLower() != "xlsx")
            {
                throw new Exception("File Content not allowed");
            }

            process.Id = Guid.NewGuid();
            process.PartitionKey = process.Id.ToString();
            process.CreatedAt = DateTime.UtcNow;
            process.ChangedAt = DateTime.UtcNow;
            process.Extension = process.Extension.ToLower();
            
            

            // Id, CreatedAt and Extension are set above because GetLayoutPath builds the upload
            // path from them. The blob is written before the record.
            await _blobService.Upload(_configuration["Blob:Container"], GetLayoutPath(process), Convert.FromBase64String(content));
            var result = await _layoutTemplateRepository.CreateItemAsync(process);
            // The queue name is "guru-onlayout-upload" followed by the "Slot" setting; the message
            // body is the new id.
            _queueService.Send(process.Id.ToString(), "guru-onlayout-upload" + _configuration["Slot"]);
            return result.Resource;
        }

        public async Task<LayoutProcess> Update(LayoutProcess process)
        {
            process.ChangedAt = DateTime.UtcNow;
            var result = await _layoutTemplateRepository.UpsertItemAsync(process);
            return result;
        }

        /// <summary>
        /// Soft delete through Update; any exception from the read or the write is turned into
        /// false.
        /// </summary>
        public async Task<bool> Delete(Guid id, string author)
        {
            try
            {
                var layout = await Get(id);
                layout.Deleted = true;
                layout.LastAuthor = author;
                await Update(layout);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public string GetLayoutPath(LayoutProcess layoutProcess)
        {
            // Date parts are not zero-padded, so month 3 gives the segment "3", not "03".
            var path = $"layouts/{layoutProcess.Country}/{layoutProcess.TenantId}/{layoutProcess.CreatedAt.Year}/{layoutProcess.CreatedAt.Month}/{layoutProcess.CreatedAt.Day}/{layoutProcess.Id}.{layoutProcess.Extension}";
            return path;

        }

        /// <summary>
        /// Returns a fixed users import template from the same container, independent of tenant.
        /// </summary>
        public async Task<byte[]> GetUserLayout()
        {
            var path = "imports/layouts/users/Layout_Users.xlsx";
            var file = await _blobService.GetBytes(_configuration["Blob:Container"], path);
            return file;
        }

    }
}
