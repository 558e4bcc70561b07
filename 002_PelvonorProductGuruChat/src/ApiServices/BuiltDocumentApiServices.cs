using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class BuiltDocumentApiServices : IBuiltDocumentApiServices
    {
        IApiPetitionHandler _apiPetitionHandler;

        public BuiltDocumentApiServices(IApiPetitionHandler apiPetitionHandler)
        {
            _apiPetitionHandler = apiPetitionHandler;
        }

        /// <summary>
        /// The template bytes travel as Base64 text in the same request as the document.
        /// </summary>
        public async Task<BuiltDocument> Create(BuiltDocument document, byte[] templateContent)
        {
            var request = new BuildDocumentRequest
            {
                Document = document,
                TemplateContent = await templateContent.ConvertFileToBase64()
            };

            var response = await _apiPetitionHandler.PostAsync("builtDocument/create", request);

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<BuiltDocument>(jsonDocument.RootElement.GetProperty("Data"));
        }

        public async Task<List<BuiltDocument>?> Get()
        {
            var response = await _apiPetitionHandler.GetAsync("builtDocument/get");

            // An empty response returns null rather than an empty list.
            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<List<BuiltDocument>>(jsonDocument.RootElement.GetProperty("Data"));
        }

        public async Task<string> DownloadBuiltDocument(Guid id)
        {
            var response = await _apiPetitionHandler.GetAsync("builtDocument/download", new { id });

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            // Returns the File property as text. For a JSON string that is its unescaped value.
            return jsonDocument.RootElement.GetProperty("File").ToString();
        }

        public async Task<bool> Delete(Guid id)
        {
            // Delete is sent as a GET with id as a parameter. The result is the envelope's Success
            // flag.
            var response = await _apiPetitionHandler.GetAsync("builtDocument/delete", new { id });

            if (string.IsNullOrEmpty(response))
                return false;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<bool>(jsonDocument.RootElement.GetProperty("Success"));
        }
    }
}
