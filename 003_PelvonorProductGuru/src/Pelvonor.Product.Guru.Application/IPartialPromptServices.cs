/*
 * Contract for partial prompts: create, update, delete, fetch by id, and list them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application
{
    public interface IPartialPromptServices
    {
        Task<PartialPrompt> Create(PartialPrompt partialPrompt);

        Task<PartialPrompt> Update(PartialPrompt partialPrompt);

        Task<bool> Delete(Guid partialPromptId);

        Task<PartialPrompt> GetById(Guid partialPromptId);

        /// <summary>
        /// GetAll takes no tenant or other filter.
        /// </summary>
        Task<List<PartialPrompt>> GetAll();
    }
}
