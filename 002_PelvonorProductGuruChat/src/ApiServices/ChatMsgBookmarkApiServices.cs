/*
 * Wraps remote bookmark operations on chat messages. Each method passes a route and a payload to
 * the injected petition handler, then reads the JSON reply text. Replies are read as an envelope:
 * the Data property holds the entity or list, and the Success property holds the outcome of a
 * delete. A null or empty reply gives null, or false for Delete, instead of an exception.
 * Malformed JSON or a missing property does throw.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class ChatMsgBookmarkApiServices : IChatMsgBookmarkApiServices
    {
        /// <summary>
        /// One handler is shared by every call, and every route in this class passes false and
        /// GuruFront as its last two arguments.
        /// </summary>
        private IApiPetitionHandler _apiPetitionHandler;

        public ChatMsgBookmarkApiServices(IApiPetitionHandler apiPetitionHandler)
        {
            _apiPetitionHandler = apiPetitionHandler;
        }

        public async Task<ChatMsgBookmark> Create(ChatMsgBookmark savedMessage)
        {
            var response = await _apiPetitionHandler.PostAsync("ChatMsgBookmark/create", savedMessage, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            // The parsed document is disposed when the method ends, which is fine because
            // Deserialize builds a standalone object from the element. For a reply like
            // {"Data":{...}}, only the inner object is mapped, and under default options property
            // names must match ChatMsgBookmark exactly, including case.
            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ChatMsgBookmark>(json.RootElement.GetProperty("Data"));
        }

        public async Task<List<ChatMsgBookmark>> Get()
        {
            var response = await _apiPetitionHandler.GetAsync("ChatMsgBookmark/get", null, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<List<ChatMsgBookmark>>(json.RootElement.GetProperty("Data"));
        }

        public async Task<ChatMsgBookmark> GetById(Guid savedMessageId)
        {
            var response = await _apiPetitionHandler.GetAsync("ChatMsgBookmark/getById", new { savedMessageId }, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ChatMsgBookmark>(json.RootElement.GetProperty("Data"));
        }

        public async Task<ChatMsgBookmark> Update(ChatMsgBookmark savedMessage)
        {
            var response = await _apiPetitionHandler.PostAsync("ChatMsgBookmark/update", savedMessage, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ChatMsgBookmark>(json.RootElement.GetProperty("Data"));
        }

        public async Task<bool> Delete(Guid savedMessageId)
        {
            var response = await _apiPetitionHandler.GetAsync("ChatMsgBookmark/delete", new { savedMessageId }, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<bool>(json.RootElement.GetProperty("Success"));
        }
    }
}
