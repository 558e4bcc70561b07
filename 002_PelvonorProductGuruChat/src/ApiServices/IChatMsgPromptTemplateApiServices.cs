/*
 * Declares two ChatMsgPromptTemplate calls: creating one, which returns a nullable result, and
 * listing the templates for a contact bot Guid.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;

using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IChatMsgPromptTemplateApiServices
	{
		Task<ChatMsgPromptTemplate?> Create(ChatMsgPromptTemplate promptTemplate);

		Task<List<ChatMsgPromptTemplate>?> Get(Guid contactBotId);
	}
}
