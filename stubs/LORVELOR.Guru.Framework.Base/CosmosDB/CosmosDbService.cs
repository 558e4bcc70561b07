// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: a document store held in memory and saved as JSON files.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB
{
    /// <summary>The Cosmos SDK response type; its constructor is protected, so the store answers with this subclass.</summary>
    public class StoredItemResponse<T> : ItemResponse<T>
    {
        private readonly T _resource;
        private readonly HttpStatusCode _statusCode;
        public StoredItemResponse(T resource, HttpStatusCode statusCode) { _resource = resource; _statusCode = statusCode; }
        public override T Resource => _resource;
        public override HttpStatusCode StatusCode => _statusCode;
        public override Headers Headers { get; } = new Headers();
    }

    /// <summary>
    /// One container per entity type, held in memory and written to "&lt;folder&gt;/&lt;container&gt;.json" after every write
    /// (loaded from that file on first use, so data lasts across restarts and a seed file can be shipped).
    /// Setting "CosmosDb:DataFolder" (default "App_Data/cosmos", relative to the content root); container name defaults to typeof(T).Name.
    /// Items are keyed by Id alone (the partition key argument is not checked). Every item handed out is a copy.
    /// A predicate that throws for an item (e.g. a null string field) counts as no match, as Cosmos does for missing fields.
    /// </summary>
    public class CosmosDbService<T> : ICosmosDbService<T> where T : CosmosDbBase
    {
        private sealed class Container
        {
            public readonly string File;
            public readonly OrderedDictionary<Guid, T> Items = new();
            public Container(string file)
            {
                File = file;
                foreach (var item in JsonFileStore.Load<T>(file)) Items[item.Id] = item;
            }
            public void Save() => JsonFileStore.Save(File, Items.Values);
        }

        private static readonly ConcurrentDictionary<string, object> Containers = new();
        private readonly Container _container;

        public CosmosDbService(IConfiguration configuration, string containerName = null)
        {
            var folder = JsonFileStore.ResolveFolder(configuration, configuration?["CosmosDb:DataFolder"] ?? "App_Data/cosmos");
            var file = Path.Combine(folder, (string.IsNullOrWhiteSpace(containerName) ? typeof(T).Name : containerName) + ".json");
            _container = Containers.GetOrAdd(file, f => new Container(f)) as Container
                ?? throw new InvalidOperationException($"The container file {file} is already used by another entity type.");
        }

        public Task<ItemResponse<T>> CreateItemAsync(T item)
        {
            lock (_container)
            {
                if (_container.Items.ContainsKey(item.Id))
                    throw new CosmosException($"An item with id {item.Id} already exists.", HttpStatusCode.Conflict, 0, null, 0);
                var stored = JsonFileStore.Copy(item);
                _container.Items[item.Id] = stored;
                _container.Save();
                return Task.FromResult<ItemResponse<T>>(new StoredItemResponse<T>(JsonFileStore.Copy(stored), HttpStatusCode.Created));
            }
        }

        public Task<T> UpsertItemAsync(T item)
        {
            lock (_container)
            {
                var stored = JsonFileStore.Copy(item);
                _container.Items[item.Id] = stored;
                _container.Save();
                return Task.FromResult(JsonFileStore.Copy(stored));
            }
        }

        public Task<T> GetItemAsync(Guid id, string partitionKey)
        {
            lock (_container)
                return Task.FromResult(_container.Items.TryGetValue(id, out var item) ? JsonFileStore.Copy(item) : null);
        }

        public Task<List<T>> GetItemsAsync() => Task.FromResult(Query(null).Select(JsonFileStore.Copy).ToList());

        public Task<List<T>> GetItemsAsync(Expression<Func<T, bool>> predicate) =>
            Task.FromResult(Query(predicate).Select(JsonFileStore.Copy).ToList());

        public Task<CosmosDbResult<T>> GetItemsAsync(Expression<Func<T, bool>> predicate, int take, int skip, OrderType order,
            Expression<Func<T, object>> orderBy = null, string sortLabel = null)
        {
            IEnumerable<T> items = Query(predicate);
            var parts = (sortLabel ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var property = parts.Length > 0
                ? typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => string.Equals(p.Name, parts[0], StringComparison.OrdinalIgnoreCase))
                : null;
            if (property != null)
            {
                bool descending = parts.Length > 1 && parts[1].StartsWith("DESC", StringComparison.OrdinalIgnoreCase);
                items = descending ? items.OrderByDescending(property.GetValue, Comparer<object>.Default)
                                   : items.OrderBy(property.GetValue, Comparer<object>.Default);
            }
            else if (order != OrderType.NonOrdered)
            {
                Func<T, object> key = orderBy != null ? orderBy.Compile() : x => x.CreatedAt;
                items = order == OrderType.Descending ? items.OrderByDescending(key, Comparer<object>.Default)
                                                      : items.OrderBy(key, Comparer<object>.Default);
            }
            items = items.Skip(Math.Max(skip, 0));
            if (take > 0) items = items.Take(take);
            return Task.FromResult(new CosmosDbResult<T> { Items = items.Select(JsonFileStore.Copy).ToList() });
        }

        public Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate) =>
            Task.FromResult(JsonFileStore.Copy(Query(predicate).FirstOrDefault()));

        public Task<int> CountItemsAsync(Expression<Func<T, bool>> predicate) => Task.FromResult(Query(predicate).Count);

        /// <summary>Removes the item; an absent item is ignored.</summary>
        public Task DeleteItemAsync(Guid id, string partitionKey)
        {
            lock (_container)
            {
                if (_container.Items.Remove(id)) _container.Save();
            }
            return Task.CompletedTask;
        }

        /// <summary>The stored items (not copies) matching the predicate, in insertion order.</summary>
        private List<T> Query(Expression<Func<T, bool>> predicate)
        {
            var match = predicate == null ? null : ((Expression<Func<T, bool>>)new NullStringTerms().Visit(predicate)).Compile();
            lock (_container)
                return _container.Items.Values.Where(x => match == null || Matches(match, x)).ToList();
        }

        private static bool Matches(Func<T, bool> match, T item)
        {
            try { return match(item); }
            catch (Exception) { return false; }
        }

        /// <summary>As in Cosmos, a string test on a missing (null) member is false for that term only, not for the whole filter.</summary>
        private sealed class NullStringTerms : ExpressionVisitor
        {
            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                var call = (MethodCallExpression)base.VisitMethodCall(node);
                return call.Object is MemberExpression && call.Object.Type == typeof(string) && call.Type == typeof(bool)
                    ? Expression.AndAlso(Expression.NotEqual(call.Object, Expression.Constant(null, typeof(string))), call)
                    : call;
            }
        }
    }
}
