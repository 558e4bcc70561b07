/*
 * Declares the prompt calls. EnhancePrompt takes prompt and knowledge text and returns a nullable
 * pair of strings. AnswerPrompt takes the prompt, bot and message Guids, the earlier messages, and
 * playground and embedded flags. GetGuruTemplate returns a nullable string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;


using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public interface IPromptService
    {
        Task<Tuple<string,string>?> EnhancePrompt(string actualPrompt, string knowledge);

        Task<string?> AnswerPrompt(string actualPrompt, Guid contactBotId, Guid messageId, List<ChatMsg> messages, bool playground, bool isEmbeded);

		Task<string?> GetGuruTemplate();
    }
}
