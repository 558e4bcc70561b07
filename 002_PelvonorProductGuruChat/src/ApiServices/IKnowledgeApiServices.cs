/*
 * Declares the calls for FileUpload records. Upload takes a list of browser-file and byte-array
 * pairs for one bot, a single pair, or a FileUploadRequest. Get takes a bot Guid with take
 * defaulting to 0, an upload Guid, or a TablePaginationState, which returns a count with a
 * nullable list. Publish, UnPublish and Delete return bools.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;

using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IKnowledgeApiServices
	{
        Task<List<FileUpload>> Upload(List<Tuple<CustomBrowserFile, byte[]>> selectedFiles, Guid contactBotId);

        Task<FileUpload?> Upload(Tuple<CustomBrowserFile, byte[]> selectedFile, Guid contactBotId);
        Task<FileUpload?> Upload(FileUploadRequest request);

        Task<List<FileUpload>?> Get(Guid contactBotId, int take = 0);

        Task<FileUpload?> Get(Guid fileUploadId);

        Task<Tuple<int,List<FileUpload>?>> Get(TablePaginationState state);

        Task<bool> Publish(Guid fileUploadId);

        Task<bool> UnPublish(Guid fileUploadId);

        Task<bool> Delete(Guid fileUploadId);

        Task<string> DownloadFile(Guid fileUploadId, bool metadata);
    }
}
