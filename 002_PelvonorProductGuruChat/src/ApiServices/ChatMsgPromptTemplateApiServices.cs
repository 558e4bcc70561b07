/*
 * Creates chat prompt templates and lists the ones tied to a contact bot by calling the petition
 * handler and unwrapping the Data property of the JSON reply. An empty reply gives null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class ChatMsgPromptTemplateApiServices : IChatMsgPromptTemplateApiServices
    {
        private readonly IApiPetitionHandler _apiPetitionHandler;

        public ChatMsgPromptTemplateApiServices(IApiPetitionHandler apiPetitionHandler)
        {
            _apiPetitionHandler = apiPetitionHandler;
        }

        public async Task<ChatMsgPromptTemplate> Create(ChatMsgPromptTemplate promptTemplate)
        {
            // These routes use a capitalised action name, unlike the lowercase routes in the
            // neighbouring services.
            var response = await _apiPetitionHandler.PostAsync("ChatMsgPromptTemplate/Create", promptTemplate, false, "GuruFront");

            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ChatMsgPromptTemplate>(json.RootElement.GetProperty("Data"));
        }

        public async Task<List<ChatMsgPromptTemplate>> Get(Guid contactBotId)
        {
            var response = await _apiPetitionHandler.GetAsync("ChatMsgPromptTemplate/Get", new { contactBotId }, false, "GuruFront");

            // Get returns null both for an empty reply and for a Data value of JSON null, so
            // callers must null-check before iterating. An empty JSON array gives an empty list
            // instead.
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            using var json = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<List<ChatMsgPromptTemplate>>(json.RootElement.GetProperty("Data"));
        }
    }
}
