/*
 * Declares CRUD calls for ChatMsgBookmark. Create, Update and GetById return a nullable record,
 * Get returns a nullable list and takes no filter, and Delete takes a Guid and returns a bool.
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

	public interface IChatMsgBookmarkApiServices
	{
		Task<ChatMsgBookmark?> Create(ChatMsgBookmark savedMessage);
		Task<ChatMsgBookmark?> Update(ChatMsgBookmark savedMessage);
		Task<List<ChatMsgBookmark>?> Get();
		Task<ChatMsgBookmark?> GetById(Guid savedMessageId);
		Task<bool> Delete(Guid savedMessageId);
	}
}
