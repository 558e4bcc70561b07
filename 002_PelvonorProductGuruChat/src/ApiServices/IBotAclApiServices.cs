/*
 * Declares the async create, update, delete and lookup operations for BotACL records, found either
 * by the record's own Guid or by a bot's Guid.
 */
using LORVELOR.Guru.Framework.Base.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IBotAclApiServices
	{	
		Task<BotACL> Create(BotACL botAcl);

		Task<BotACL> Update(BotACL botAcl);

		Task<bool> Delete(Guid botAclId);

		Task<BotACL?> GetById(Guid botAclId);

		/// <summary>
		/// The list is nullable, so callers must handle null as well as an empty list.
		/// </summary>
		Task<List<BotACL>?> GetByBotId(Guid botId);
	}
}
