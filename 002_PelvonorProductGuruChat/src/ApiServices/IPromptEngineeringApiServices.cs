/*
 * Declares CRUD calls for PromptEngineering records. Create, lookup by Guid and update return a
 * nullable record, GetAll returns a nullable list of all records, and Delete takes a Guid and
 * returns a success flag.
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
	public interface IPromptEngineeringApiServices
	{
		Task<PromptEngineering?> Create(PromptEngineering promptEngineering);

		Task<PromptEngineering?> GetById(Guid promptEngineeringId);

		Task<PromptEngineering?> Update(PromptEngineering promptEngineering);

		Task<List<PromptEngineering>?> GetAll();

		Task<bool> Delete(Guid promptEngineeringId);
	}
}
