/*
 * Declares CRUD calls for PartialPrompt records. Create, lookup by Guid and update return nullable
 * results, GetAll returns a nullable list, and Delete returns a success flag.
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
	public interface IPartialPromptApiServices
	{
		Task<PartialPrompt?> Create(PartialPrompt partialPrompt);

		Task<PartialPrompt?> GetById(Guid partialPromptId);

		Task<PartialPrompt?> Update(PartialPrompt partialPrompt);

		Task<List<PartialPrompt>?> GetAll();

		Task<bool> Delete(Guid partialPromptId);
	}
}
