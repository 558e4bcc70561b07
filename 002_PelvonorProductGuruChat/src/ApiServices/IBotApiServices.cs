/*
 * Declares create, read, update and delete calls for ContactBot records. Create returns a
 * non-nullable bot, while the lookups and updates return nullable results and Delete reports
 * success as a bool. UpdateSupplementaryInstructions is a separate update that takes the whole
 * bot.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IBotApiServices
	{
		Task<ContactBot> Create(ContactBot bot);

		Task<ContactBot?> GetById(Guid botId);

		Task<List<ContactBot>?> GetUserBots();

		Task<ContactBot?> Update(ContactBot bot);

		Task<ContactBot?> UpdateSupplementaryInstructions(ContactBot bot);

		Task<bool> Delete(Guid botId);
	}
}
