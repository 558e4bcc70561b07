/*
 * Calls the API's bot endpoints through IApiPetitionHandler. Each method sends a GET or POST
 * request, then reads one named property of the JSON reply ("Bot", "Bots", or "Success") into its
 * result. An empty or failed reply gives null for a single bot, an empty list for GetUserBots, and
 * false for Delete.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class BotApiServices : IBotApiServices
    {
        IApiPetitionHandler _apiPetitionHandler;

        public BotApiServices(IApiPetitionHandler apiPetitionHandler)
        {
            _apiPetitionHandler = apiPetitionHandler;
        }

        public async Task<ContactBot> Create(ContactBot bot)
        {
            // The bot is posted as the JSON body.
            var response = await _apiPetitionHandler.PostAsync("bot/create", bot);

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            // The default serializer options match property names case-sensitively, so the "Bot"
            // object's names must equal ContactBot's property names exactly.
            return JsonSerializer.Deserialize<ContactBot>(jsonDocument.RootElement.GetProperty("Bot"));
        }

        public async Task<ContactBot?> GetById(Guid botId)
        {
            // The anonymous object becomes the query string ?botId=<guid>.
            var response = await _apiPetitionHandler.GetAsync("bot/getById", new { botId });

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ContactBot>(jsonDocument.RootElement.GetProperty("Bot"));
        }

        public async Task<List<ContactBot>?> GetUserBots()
        {
            var response = await _apiPetitionHandler.GetAsync("bot/getUserBots");

            // Returns an empty list rather than null, so callers can iterate without a check.
            if (string.IsNullOrEmpty(response))
                return new List<ContactBot>();

            using var jsonDocument = JsonDocument.Parse(response);
            // A JSON null under "Bots" still deserializes to null.
            return JsonSerializer.Deserialize<List<ContactBot>>(jsonDocument.RootElement.GetProperty("Bots"));
        }

        public async Task<ContactBot?> Update(ContactBot bot)
        {
            var response = await _apiPetitionHandler.PostAsync("bot/update", bot);

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ContactBot>(jsonDocument.RootElement.GetProperty("Bot"));
        }

        public async Task<ContactBot?> UpdateSupplementaryInstructions(ContactBot bot)
        {
            // Sends the same bot payload as Update, but to its own endpoint.
            var response = await _apiPetitionHandler.PostAsync("bot/UpdateSupplementaryInstructions", bot);

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<ContactBot>(jsonDocument.RootElement.GetProperty("Bot"));
        }

        public async Task<bool> Delete(Guid botId)
        {
            // Deletion is sent as a GET with the id in the query.
            var response = await _apiPetitionHandler.GetAsync("bot/delete", new { botId });

            if (string.IsNullOrEmpty(response))
                return false;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<bool>(jsonDocument.RootElement.GetProperty("Success"));
        }
    }
}
