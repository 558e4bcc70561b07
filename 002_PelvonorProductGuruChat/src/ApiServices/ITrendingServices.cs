/*
 * Declares one call that returns a nullable list of strings for a contact bot Guid.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface ITrendingServices
	{
		Task<List<string>?> ListTrending(Guid contactBotId);
	}
}
