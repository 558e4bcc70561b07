/*
 * Keeps PromptEngineering records in a Cosmos DB container through the injected repository, with
 * the same soft-delete scheme. Delete sets Deleted and saves the record through Update. GetAll
 * returns only unflagged records of one tenant. Each item's partition key is its id string, so
 * GetById passes the id twice.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public class PromptEngineeringServices : IPromptEngineeringServices
{
    private readonly ICosmosDbService<PromptEngineering> _promptEngineeringRepository;

    public PromptEngineeringServices(ICosmosDbService<PromptEngineering> promptEngineeringRepository)
    {
        _promptEngineeringRepository = promptEngineeringRepository;
    }

    public async Task<PromptEngineering> Create(PromptEngineering promptEngineering)
    {
        // A fresh Guid on each call means Create stores a new record each time, unless the lookup
        // below finds that id already stored.
        promptEngineering.Id = Guid.NewGuid();
        promptEngineering.PartitionKey = promptEngineering.Id.ToString();
        var promptEngineeringFind = await GetById(promptEngineering.Id);
        if (promptEngineeringFind is null)
        {
            promptEngineering.CreatedAt = DateTime.UtcNow;
            promptEngineering.ChangedAt = DateTime.UtcNow;
            var result = await _promptEngineeringRepository.CreateItemAsync(promptEngineering);
            return result.Resource;
        }
        else if (promptEngineeringFind.Deleted)
        {
            promptEngineeringFind.Deleted = false;
            return await Update(promptEngineeringFind);
        }

        return promptEngineeringFind;
    }

    public async Task<PromptEngineering> Update(PromptEngineering promptEngineering)
    {
        try
        {
            promptEngineering.ChangedAt = DateTime.UtcNow;
            // ChangedAt is stamped before the upsert, so a revive or a soft delete also refreshes
            // it. Any exception here yields null instead of a record.
            return await _promptEngineeringRepository.UpsertItemAsync(promptEngineering);
        }
        catch
        {
            return null;
        }
    }

    public async Task<List<PromptEngineering>?> GetAll(Guid tenantId)
    {
        // The tenant is filtered only here. GetById returns a record of any tenant, including
        // soft-deleted ones.
        return await _promptEngineeringRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId);
    }

    public async Task<PromptEngineering?> GetById(Guid promptEngineeringId)
    {
        return await _promptEngineeringRepository.GetItemAsync(promptEngineeringId, promptEngineeringId.ToString());
    }

    public async Task<bool> Delete(Guid promptEngineeringId)
    {
        try
        {
            var promptEngineering = await GetById(promptEngineeringId);
            // If GetById returns null, this assignment throws and the catch reports false. A null
            // result from Update also gives false.
            promptEngineering.Deleted = true;
            return await Update(promptEngineering) != null;
        }
        catch
        {
            return false;
        }
    }
}
