/*
 * Declares create, update, lookup by Guid and delete for ChatMsgFeedback. The first three return a
 * nullable record, and Delete returns a success flag.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;

using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IChatMsgFeedbackApiServices
	{
		Task<ChatMsgFeedback?> Create(ChatMsgFeedback messageFeedback);
		Task<ChatMsgFeedback?> Update(ChatMsgFeedback messageFeedback);
		Task<ChatMsgFeedback?> GetById(Guid messageFeedbackId);
		Task<bool> Delete(Guid messageFeedbackId);
	}
}
