// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: the document store interface the application calls.
using System.Linq.Expressions;
using Microsoft.Azure.Cosmos;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB
{
    public enum OrderType { Ascending, Descending, NonOrdered }

    public class CosmosDbResult<T>
    {
        public List<T> Items { get; set; } = new();
    }

    public interface ICosmosDbService<T> where T : CosmosDbBase
    {
        Task<ItemResponse<T>> CreateItemAsync(T item);
        Task<T> UpsertItemAsync(T item);
        Task<T> GetItemAsync(Guid id, string partitionKey);
        Task<List<T>> GetItemsAsync();
        Task<List<T>> GetItemsAsync(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// One page of items. The order comes from, in this priority: the sort label (<paramref name="sortLabel"/>,
        /// "Property ASC|DESC"), then <paramref name="orderBy"/> with <paramref name="order"/>,
        /// then CreatedAt with <paramref name="order"/>; OrderType.NonOrdered keeps insertion order. take &lt;= 0 means no limit.
        /// </summary>
        Task<CosmosDbResult<T>> GetItemsAsync(Expression<Func<T, bool>> predicate, int take, int skip, OrderType order,
            Expression<Func<T, object>> orderBy = null, string sortLabel = null);
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);
        Task<int> CountItemsAsync(Expression<Func<T, bool>> predicate);
        Task DeleteItemAsync(Guid id, string partitionKey);
    }
}
