/*
 * Sends create, update, fetch and delete requests for chat message feedback through the injected
 * petition handler and unwraps the JSON envelope of each reply. Methods that return an entity read
 * the Data property, and Delete reads Success. An empty reply gives null or false, so callers
 * cannot tell it apart from a Data value of JSON null.
 */
using System;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class ChatMsgFeedbackApiServices : IChatMsgFeedbackApiServices
    {
        private readonly IApiPetitionHandler _apiPetitionHandler;
        public ChatMsgFeedbackApiServices(IApiPetitionHandler apiPetitionHandler)
        {
            _apiPetitionHandler = apiPetitionHandler;
        }

        public async Task<ChatMsgFeedback> Create(ChatMsgFeedback messageFeedback)
        {
            var response = await _apiPetitionHandler.PostAsync("ChatMsgFeedback/create", messageFeedback, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ChatMsgFeedback>(json.RootElement.GetProperty("Data"));
        }

        public async Task<ChatMsgFeedback> Update(ChatMsgFeedback messageFeedback)
        {
            var response = await _apiPetitionHandler.PostAsync("ChatMsgFeedback/update", messageFeedback, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ChatMsgFeedback>(json.RootElement.GetProperty("Data"));
        }

        public async Task<ChatMsgFeedback> GetById(Guid messageFeedbackId)
        {
            var response = await _apiPetitionHandler.GetAsync("ChatMsgFeedback/getById", new { messageFeedbackId }, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ChatMsgFeedback>(json.RootElement.GetProperty("Data"));
        }

        public async Task<bool> Delete(Guid messageFeedbackId)
        {
            // Delete goes through GetAsync rather than PostAsync, and sends the id wrapped in an
            // anonymous object named messageFeedbackId, the same shape GetById uses.
            var response = await _apiPetitionHandler.GetAsync("ChatMsgFeedback/delete", new { messageFeedbackId }, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            using var json = JsonDocument.Parse(response);
            // Success must be a JSON true or false. A reply of {"Success":true} gives true, a
            // missing property throws KeyNotFoundException, and a null value throws JsonException.
            return JsonSerializer.Deserialize<bool>(json.RootElement.GetProperty("Success"));
        }
    }
}
