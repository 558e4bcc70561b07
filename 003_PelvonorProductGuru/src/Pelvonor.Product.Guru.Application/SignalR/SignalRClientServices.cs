/*
 * Keeps SignalR client records in a Cosmos DB container through an injected generic service.
 * Adding derives the record id from email plus client id and creates the item only when none with
 * that id exists. Lookups go by token, by email and client id, or by client id alone; updates
 * stamp the change time and upsert; deletion removes every record carrying a token.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain.SignalR;

namespace Pelvonor.Product.Guru.Application.SignalR;

public class SignalRClientServices:ISignalRClientServices
{
    private readonly ICosmosDbService<SignalRClient> _signalRClientRepository;

    public SignalRClientServices(ICosmosDbService<SignalRClient> signalRClientRepository)
    {
        _signalRClientRepository = signalRClientRepository;
    }

    public async Task<bool> AddClient(SignalRClient client)
    {
        client.Id = (client.Email+client.ClientId).ToGuid();
        // The partition key equals the id, so each client sits in its own partition.
        client.PartitionKey = client.Id.ToString();
        client.CreatedAt = DateTime.UtcNow;
        client.ChangedAt = DateTime.UtcNow;
        // An existing item is left untouched, and the method still returns true.
        if (await _signalRClientRepository.CountItemsAsync(x=>x.Id==client.Id)==0)
        {
            await _signalRClientRepository.CreateItemAsync(client);
        }
        
        return true;
    }

    public async Task<List<SignalRClient>> GetClient(Guid tokenId)
    {
        // Only enabled clients are returned.
        return (await _signalRClientRepository.GetItemsAsync(x => x.TokenId == tokenId&&x.Enabled))
            .ToList();
    }

    public async Task<SignalRClient> GetClient(string email, string clientId)
    {
        return (await _signalRClientRepository.FirstOrDefaultAsync(x => x.Email == email && x.ClientId == clientId));
    }
    public async Task<SignalRClient> GetClient(string clientId)
    {
        return (await _signalRClientRepository.FirstOrDefaultAsync(x =>  x.ClientId == clientId));
    }

    public async Task<SignalRClient> UpdateClient(SignalRClient client)
    {
        client.ChangedAt = DateTime.UtcNow;
        return await _signalRClientRepository.UpsertItemAsync(client);
    }

    public async Task DeleteClientsConnection(Guid tokenId)
    {
        // Disabled clients are included here, unlike the token lookup.
        var clients =
            await _signalRClientRepository.GetItemsAsync(x => x.TokenId == tokenId);
        foreach (var client in clients)
        {
            await _signalRClientRepository.DeleteItemAsync(client.Id, client.PartitionKey);
        }
    }
}
