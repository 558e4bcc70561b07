/*
 * Contract for prompt engineering records: create, update, delete and fetch by id.
 */
using System;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Domain;
using System.Collections.Generic;

namespace Pelvonor.Product.Guru.Application
{
    public interface IPromptEngineeringServices
    {
        Task<PromptEngineering> Create(PromptEngineering promptEngineering);
        Task<PromptEngineering> Update(PromptEngineering promptEngineering);
        Task<bool> Delete(Guid promptEngineeringId);
        Task<PromptEngineering> GetById(Guid promptEngineeringId);
        /// <summary>
        /// GetAll is scoped to a single tenant.
        /// </summary>
        Task<List<PromptEngineering>> GetAll(Guid tenantId);
    }
}
