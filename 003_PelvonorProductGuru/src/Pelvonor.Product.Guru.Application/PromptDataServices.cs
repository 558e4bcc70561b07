/*
 * Saves prompt records through a Cosmos DB repository and reads them back, either all of them or
 * only those for one bot name.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public class PromptDataServices : IPromptDataServices
{
    private readonly ICosmosDbService<PromptData> _promptDataRepository;

    public PromptDataServices(ICosmosDbService<PromptData> promptDataRepository)
    {
        _promptDataRepository = promptDataRepository;
    }

    public async Task ProcessData(PromptData data)
    {
        // Each saved record gets a new Guid, replacing any Id it came with. The same value is used
        // as its partition key.
        data.Id = Guid.NewGuid();
        data.PartitionKey = data.Id.ToString();
        await _promptDataRepository.CreateItemAsync(data);
    }
    
    public async Task<List<PromptData>> GetAll(string? botName = "")
    {
        // Both null and empty mean no filter, so every item is returned.
        if (string.IsNullOrEmpty(botName))
            return await _promptDataRepository.GetItemsAsync();
        
        return await _promptDataRepository.GetItemsAsync(x => x.ContactBotName == botName);
    }
}
