/*
 * Creates, fetches and updates Excel data descriptors by sending routes and payloads to the
 * injected petition handler and mapping the Data property of each JSON reply back to an
 * ExcelDataDescriptor. A descriptor can be looked up by its own id or by the id of the file upload
 * it describes. Every method returns null on an empty reply, while malformed JSON or a reply
 * without Data throws.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class ExcelDataDescriptorApiServices : IExcelDataDescriptorApiServices
    {
        private readonly AuthStateServices _authStateServices;
        private readonly IApiPetitionHandler _apiPetitionHandler;

        public ExcelDataDescriptorApiServices(AuthStateServices authStateServices, IApiPetitionHandler apiPetitionHandler)
        {
            _authStateServices = authStateServices;
            _apiPetitionHandler = apiPetitionHandler;
        }

        public async Task<ExcelDataDescriptor> Create(ExcelDataDescriptor excelDataDescriptor)
        {
            var response = await _apiPetitionHandler.PostAsync("excelDescriptor/create", excelDataDescriptor, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ExcelDataDescriptor>(json.RootElement.GetProperty("Data"));
        }

        public async Task<ExcelDataDescriptor> GetById(Guid dataDescriptorId)
        {
            var response = await _apiPetitionHandler.GetAsync("excelDescriptor/getById", new { dataDescriptorId }, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ExcelDataDescriptor>(json.RootElement.GetProperty("Data"));
        }        

        /// <summary>
        /// This lookup is keyed on the upload rather than the descriptor, so it serves callers that
        /// hold only a file upload id. The anonymous object carries that id as fileUploadId.
        /// </summary>
        public async Task<ExcelDataDescriptor> GetByFileUploadId(Guid fileUploadId)
        {
            var response = await _apiPetitionHandler.GetAsync("excelDescriptor/getByFileUploadId", new { fileUploadId }, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ExcelDataDescriptor>(json.RootElement.GetProperty("Data"));
        }

        /// <summary>
        /// Update returns a new object deserialized from Data, separate from the argument passed
        /// in. When the reply is empty it returns null, which leaves the caller's own instance as
        /// the only copy.
        /// </summary>
        public async Task<ExcelDataDescriptor> Update(ExcelDataDescriptor excelDataDescriptor)
        {
            var response = await _apiPetitionHandler.PostAsync("excelDescriptor/update", excelDataDescriptor, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ExcelDataDescriptor>(json.RootElement.GetProperty("Data"));
        }
    }
}
