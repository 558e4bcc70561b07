/*
 * Contract that saves chat prompt templates and reads them back by user name and bot id.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application
{
    public interface IChatMsgPromptTemplateServices
    {
        Task<ChatMsgPromptTemplate> Create(ChatMsgPromptTemplate promptTemplate);
        Task<List<ChatMsgPromptTemplate>> Get(string username, Guid ContactBotId);
    }
}
