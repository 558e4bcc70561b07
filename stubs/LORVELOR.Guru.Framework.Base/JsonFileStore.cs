// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: JSON file helpers shared by the document store and the search index.
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace LORVELOR.Guru.Framework.Base
{
    internal static class JsonFileStore
    {
        // TypeNameHandling none; lists/objects created by constructors are replaced, not appended to.
        public static readonly JsonSerializerSettings Settings = new()
        {
            TypeNameHandling = TypeNameHandling.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            NullValueHandling = NullValueHandling.Include,
        };

        public static T Copy<T>(T item) =>
            item == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item, Settings), Settings);

        /// <summary>A relative folder is taken from the host's content root ("contentRoot" setting), else the current directory.</summary>
        public static string ResolveFolder(IConfiguration configuration, string folder)
        {
            if (Path.IsPathRooted(folder)) return Path.GetFullPath(folder);
            var root = configuration?["contentRoot"];
            return Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(root) ? Directory.GetCurrentDirectory() : root, folder));
        }

        public static List<T> Load<T>(string file) =>
            File.Exists(file) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(file), Settings) ?? new List<T>() : new List<T>();

        /// <summary>Writes to a temporary file and moves it over the old one, so a crash never leaves half a file.</summary>
        public static void Save<T>(string file, IEnumerable<T> items)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(items, Formatting.Indented, Settings));
            File.Move(tmp, file, true);
        }
    }
}
