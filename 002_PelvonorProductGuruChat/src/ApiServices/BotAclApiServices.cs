using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    /// <summary>
    /// Bot ACL calls through the shared petition handler. Results come from the Data or Success
    /// property of the response envelope.
    /// </summary>
    public class BotAclApiServices : IBotAclApiServices
    {
        IApiPetitionHandler _apiPetitionHandler;

        public BotAclApiServices(IApiPetitionHandler apiPetitionHandler)
        {
            _apiPetitionHandler = apiPetitionHandler;
        }

        public async Task<BotACL> Create(BotACL botAcl)
        {
            var response = await _apiPetitionHandler.PostAsync("botacl/create", botAcl);

            // An empty response body means no result, and the caller gets null.
            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            // GetProperty throws KeyNotFoundException when the envelope has no Data field.
            return JsonSerializer.Deserialize<BotACL>(jsonDocument.RootElement.GetProperty("Data"));
        }

        public async Task<BotACL> Update(BotACL botAcl)
        {
            var response = await _apiPetitionHandler.PostAsync("botacl/update", botAcl);

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<BotACL>(jsonDocument.RootElement.GetProperty("Data"));
        }

        public async Task<bool> Delete(Guid botAclId)
        {
            // Delete is sent as a GET with botAclId as a parameter. The result is the Success
            // flag.
            var response = await _apiPetitionHandler.GetAsync("botacl/delete", new { botAclId });

            if (string.IsNullOrEmpty(response))
                return false;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<bool>(jsonDocument.RootElement.GetProperty("Success"));
        }

        public async Task<BotACL?> GetById(Guid botAclId)
        {
            var response = await _apiPetitionHandler.GetAsync("botacl/getById", new { botAclId });

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<BotACL>(jsonDocument.RootElement.GetProperty("Data"));
        }

        public async Task<List<BotACL>?> GetByBotId(Guid botId)
        {
            var response = await _apiPetitionHandler.GetAsync("botacl/getByBotId", new { botId });

            // Unlike GetById, an empty response here yields an empty list, not null.
            if (string.IsNullOrEmpty(response))
                return new List<BotACL>();

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<List<BotACL>>(jsonDocument.RootElement.GetProperty("Data"));
        }
    }
}
