// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: a search index held in memory and saved as a JSON file.
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using Azure.Search.Documents;
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Models;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search
{
    public interface ISearchService<T> where T : SearchBase
    {
        Task CreateIndexIfNotExists();
        Task<List<SearchResult<T>>> SearchAsync(string text, SearchOptions options);
        Task DeleteDocument(string keyFieldName, List<string> keys);
        Task MergeOrUploadDocument(List<T> docs);
    }

    /// <summary>
    /// An index held in memory and written to "&lt;folder&gt;/&lt;index&gt;.json" after every write (loaded on first use).
    /// Setting "Search:DataFolder" (default "App_Data/search", relative to the content root); index name defaults to typeof(T).Name.
    /// Key: the property marked [SimpleField(IsKey = true)] (or [SearchableField(IsKey = true)]), else SearchBase.id.
    /// SearchAsync: options.Filter (see ODataFilter) selects documents; words of the query text are matched (accent- and
    /// case-insensitive, common Spanish/English stop words ignored) against the [SearchableField] string fields and scored
    /// BM25-like ("*" or empty text matches all with score 1). A VectorizedQuery in options.VectorSearch.Queries scores every
    /// filtered document by cosine similarity with the vector property named in its Fields; with words as well, the two rankings
    /// are fused by reciprocal rank (k = 60), as Azure AI Search does for hybrid queries. Results by score descending,
    /// then options.Skip and options.Size (no Size = all results; Azure would stop at 50). Documents returned are copies.
    /// </summary>
    public class SearchService<T> : ISearchService<T> where T : SearchBase
    {
        private sealed class Index
        {
            public readonly string File;
            public readonly OrderedDictionary<string, T> Documents = new();
            public Index(string file)
            {
                File = file;
                foreach (var doc in JsonFileStore.Load<T>(file)) Documents[KeyOf(doc)] = doc;
            }
            public void Save() => JsonFileStore.Save(File, Documents.Values);
        }

        private static readonly ConcurrentDictionary<string, object> Indexes = new();
        private static readonly PropertyInfo KeyProperty = typeof(T).GetProperties()
            .FirstOrDefault(p => p.GetCustomAttribute<SimpleFieldAttribute>()?.IsKey == true)
            ?? typeof(SearchBase).GetProperty(nameof(SearchBase.id));
        private static readonly PropertyInfo[] SearchableProperties = SearchableFields();
        private static readonly HashSet<string> StopWords = new(
            ("a al ante con de del desde el en entre es esta este la las lo los mas para pero por que se sin sobre su sus un una uno y o " +
             "an and are as at be by for from has have in is it its of on or that the this to was were will with what which who how").Split(' '));

        private readonly Index _index;

        public SearchService(IConfiguration configuration, string indexName = null)
        {
            var folder = JsonFileStore.ResolveFolder(configuration, configuration?["Search:DataFolder"] ?? "App_Data/search");
            var file = Path.Combine(folder, (string.IsNullOrWhiteSpace(indexName) ? typeof(T).Name : indexName) + ".json");
            _index = Indexes.GetOrAdd(file, f => new Index(f)) as Index
                ?? throw new InvalidOperationException($"The index file {file} is already used by another document type.");
        }

        public Task CreateIndexIfNotExists() => Task.CompletedTask;

        public Task MergeOrUploadDocument(List<T> docs)
        {
            lock (_index)
            {
                foreach (var doc in docs ?? new List<T>())
                {
                    var copy = JsonFileStore.Copy(doc);
                    if (string.IsNullOrEmpty(KeyOf(copy))) KeyProperty.SetValue(copy, Guid.NewGuid().ToString());
                    _index.Documents[KeyOf(copy)] = copy;
                }
                _index.Save();
            }
            return Task.CompletedTask;
        }

        public Task DeleteDocument(string keyFieldName, List<string> keys)
        {
            var wanted = new HashSet<string>(keys ?? new List<string>());
            lock (_index)
            {
                var gone = _index.Documents.Where(d => wanted.Contains(Convert.ToString(ODataFilter.ReadProperty(d.Value, keyFieldName), CultureInfo.InvariantCulture)))
                    .Select(d => d.Key).ToList();
                foreach (var key in gone) _index.Documents.Remove(key);
                if (gone.Count > 0) _index.Save();
            }
            return Task.CompletedTask;
        }

        public Task<List<SearchResult<T>>> SearchAsync(string text, SearchOptions options)
        {
            options ??= new SearchOptions();
            var filter = ODataFilter.Compile(options.Filter);
            List<T> docs;
            lock (_index) docs = _index.Documents.Values.Where(d => filter(d)).ToList();

            var scores = new Dictionary<T, double>();
            var terms = Words(text).Distinct().ToList();
            bool allText = string.IsNullOrWhiteSpace(text) || text.Trim() == "*";
            var textScores = allText ? docs.ToDictionary(d => d, _ => 1.0) : WordScores(docs, terms);

            var vectorQuery = options.VectorSearch?.Queries?.OfType<VectorizedQuery>().FirstOrDefault(q => q.Vector.Length > 0);
            if (vectorQuery == null)
                scores = textScores;
            else
            {
                var field = vectorQuery.Fields.FirstOrDefault() ?? "VectorText";
                var query = vectorQuery.Vector.ToArray();
                var vectorScores = docs.ToDictionary(d => d, d => Cosine(query, ODataFilter.ReadProperty(d, field)));
                if (allText)
                    scores = vectorScores;
                else
                {
                    // Reciprocal rank fusion of the word ranking and the vector ranking.
                    foreach (var ranking in new[] { textScores, vectorScores })
                    {
                        int rank = 0;
                        foreach (var pair in ranking.OrderByDescending(x => x.Value))
                            scores[pair.Key] = scores.GetValueOrDefault(pair.Key) + 1.0 / (60 + ++rank);
                    }
                }
            }

            IEnumerable<KeyValuePair<T, double>> ordered = scores.OrderByDescending(x => x.Value);
            if (options.Skip is > 0) ordered = ordered.Skip(options.Skip.Value);
            if (options.Size is > 0) ordered = ordered.Take(options.Size.Value);
            return Task.FromResult(ordered
                .Select(x => SearchModelFactory.SearchResult(JsonFileStore.Copy(x.Key), (double?)x.Value, (IDictionary<string, IList<string>>)null))
                .ToList());
        }

        private static string KeyOf(T doc) => Convert.ToString(KeyProperty.GetValue(doc), CultureInfo.InvariantCulture);

        private static PropertyInfo[] SearchableFields()
        {
            var all = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) || typeof(IEnumerable<string>).IsAssignableFrom(p.PropertyType)).ToArray();
            var marked = all.Where(p => p.GetCustomAttribute<SearchableFieldAttribute>() != null).ToArray();
            return marked.Length > 0 ? marked : all;
        }

        /// <summary>Documents holding at least one query word, scored BM25-like (idf over the filtered documents, k1 = 1.2).</summary>
        private static Dictionary<T, double> WordScores(List<T> docs, List<string> terms)
        {
            var counts = docs.ToDictionary(d => d, d => DocumentWords(d).GroupBy(w => w).ToDictionary(g => g.Key, g => g.Count()));
            var result = new Dictionary<T, double>();
            foreach (var term in terms)
            {
                int df = counts.Count(c => c.Value.ContainsKey(term));
                if (df == 0) continue;
                double idf = Math.Log(1 + (docs.Count - df + 0.5) / (df + 0.5));
                foreach (var (doc, words) in counts)
                    if (words.TryGetValue(term, out var tf))
                        result[doc] = result.GetValueOrDefault(doc) + idf * tf * 2.2 / (tf + 1.2);
            }
            return result;
        }

        private static IEnumerable<string> DocumentWords(T doc) =>
            SearchableProperties.SelectMany(p => p.GetValue(doc) switch
            {
                string s => Words(s),
                IEnumerable<string> list => list.SelectMany(Words),
                _ => Enumerable.Empty<string>(),
            });

        private static IEnumerable<string> Words(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) yield break;
            var word = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD).Append(' '))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                if (char.IsLetterOrDigit(c)) { word.Append(char.ToLowerInvariant(c)); continue; }
                if (word.Length > 0 && !StopWords.Contains(word.ToString())) yield return word.ToString();
                word.Clear();
            }
        }

        private static double Cosine(float[] query, object value)
        {
            if (value is not IEnumerable list) return 0;
            double dot = 0, a = 0, b = 0;
            int i = 0;
            foreach (var item in list)
            {
                if (i >= query.Length) break;
                double x = Convert.ToDouble(item, CultureInfo.InvariantCulture), q = query[i++];
                dot += x * q; a += q * q; b += x * x;
            }
            return a == 0 || b == 0 ? 0 : dot / Math.Sqrt(a * b);
        }
    }
}
