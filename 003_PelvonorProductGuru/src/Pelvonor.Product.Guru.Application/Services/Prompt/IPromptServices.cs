/*
 * Contract for answering prompts against bots or specific files, and for calling the GPT model
 * directly.
 */
using Pelvonor.Product.Guru.Domain.APIModels.Requests;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application
{
    public interface IPromptServices
    {
        Task<string> AnswerPrompt(PromptRequest prompt);

        Task<string> AnswerPromptFromSpecificFile(IntegratedPromptRequest request);

        /// <summary>
        /// Takes Azure OpenAI ChatCompletionsOptions. The flags choose streaming, sending to the
        /// client and personal data checks, and the model and source names are optional.
        /// </summary>
        Task<string> GptGetResponse(string tokenId, string prompt,
            Azure.AI.OpenAI.ChatCompletionsOptions chatOptions, string messageId,
            bool streamResponse, bool sendToClient, bool checkPersonalData = false, string? gptModel = null,
            string? source = null);
        Task<string> GetGuruGeneralBot();
        /// <summary>
        /// Streaming and sending to the client both default to true.
        /// </summary>
        Task<string> AnswerPromptWithoutRestriction(PromptRequest prompt, ContactBot bot, bool streamResponse = true, bool sendToClient = true);
    }
}
