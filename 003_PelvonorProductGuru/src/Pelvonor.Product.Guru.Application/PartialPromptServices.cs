/*
 * Stores PartialPrompt records in a Cosmos DB container through the injected repository, using
 * soft deletion. Delete sets a Deleted flag and saves it through Update, and GetAll leaves flagged
 * items out. Create derives the id from the name and looks it up with GetById. It then inserts the
 * record, revives a soft-deleted one through Update, or returns the one already stored. Every
 * item's partition key is its own id string, which is what GetById depends on.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public class PartialPromptServices : IPartialPromptServices
{
    private readonly ICosmosDbService<PartialPrompt> _partialPromptRepository;

    public PartialPromptServices(ICosmosDbService<PartialPrompt> partialPromptRepository)
    {
        _partialPromptRepository = partialPromptRepository;
    }

    public async Task<PartialPrompt> Create(PartialPrompt partialPrompt)
    {
        // Names that differ only in letter case give ToGuid the same input, so they resolve to the
        // same record.
        partialPrompt.Id = partialPrompt.Name.ToLower().ToGuid();
        partialPrompt.PartitionKey = partialPrompt.Id.ToString();
        var partialPromptFind = await GetById(partialPrompt.Id);
        if (partialPromptFind is null)
        {
            partialPrompt.CreatedAt = DateTime.UtcNow;
            partialPrompt.ChangedAt = DateTime.UtcNow;
            var result = await _partialPromptRepository.CreateItemAsync(partialPrompt);
            return result.Resource;
        }
        else if (partialPromptFind.Deleted)
        {
            // GetById also returns soft-deleted items. Reviving one keeps the stored fields and
            // CreatedAt, and the values passed in are discarded.
            partialPromptFind.Deleted = false;
            return await Update(partialPromptFind);
        }

        return partialPromptFind;
    }

    public async Task<PartialPrompt> Update(PartialPrompt partialPrompt)
    {
        try
        {
            partialPrompt.ChangedAt = DateTime.UtcNow;
            return await _partialPromptRepository.UpsertItemAsync(partialPrompt);
        }
        catch
        {
            // Any exception from the upsert becomes a null result, which Delete treats as failure.
            return null;
        }
    }

    public async Task<bool> Delete(Guid partialPromptId)
    {
        try
        {
            var partialPrompt = await GetById(partialPromptId);
            // An unknown id makes GetById return null, so this assignment throws and the catch
            // returns false.
            partialPrompt.Deleted = true;
            return await Update(partialPrompt) != null;
        }
        catch
        {
            return false;
        }
    }

    public async Task<PartialPrompt?> GetById(Guid partialPromptId)
    {
        return await _partialPromptRepository.GetItemAsync(partialPromptId, partialPromptId.ToString());
    }

    public async Task<List<PartialPrompt>?> GetAll()
    {
        return await _partialPromptRepository.GetItemsAsync(x => x.Deleted == false);
    }
}
