/*
 * Declares asynchronous operations to store, look up, update and remove SignalR client records.
 */
using Pelvonor.Product.Guru.Domain.SignalR;

namespace Pelvonor.Product.Guru.Application.SignalR
{
    public interface ISignalRClientServices
    {
        Task<bool> AddClient(SignalRClient client);
        /// <summary>
        /// A token id lookup returns a list of clients, while the string overloads return a single
        /// client.
        /// </summary>
        Task<List<SignalRClient>> GetClient(Guid tokenId);
        Task<SignalRClient> GetClient(string clientId);
        Task<SignalRClient> GetClient(string email, string clientId);
        Task<SignalRClient> UpdateClient(SignalRClient client);
        Task DeleteClientsConnection(Guid tokenId);
    }
}
