// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: blob storage as files under a folder.
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs
{
    public interface IBlobService
    {
        Task<bool> Upload(string container, string path, byte[] content);
        Task<byte[]> GetBytes(string container, string path);
        Task<string> GetText(string container, string path);
        bool Exists(string container, string path);
        void Delete(string container, string path);
    }

    /// <summary>
    /// Each blob is the file "&lt;folder&gt;/&lt;container&gt;/&lt;path&gt;". Setting "{sectionName}:Folder"
    /// (e.g. "Storage:Default:Folder", default "App_Data/blobs", relative to the content root).
    /// GetBytes/GetText return null for a missing blob; Delete ignores a missing blob.
    /// </summary>
    public class BlobService : IBlobService
    {
        private readonly string _root;

        public BlobService(IConfiguration configuration, string sectionName = "Storage:Default")
        {
            _root = JsonFileStore.ResolveFolder(configuration, configuration?[$"{sectionName}:Folder"] ?? "App_Data/blobs");
        }

        public async Task<bool> Upload(string container, string path, byte[] content)
        {
            var file = FilePath(container, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            await File.WriteAllBytesAsync(file, content ?? Array.Empty<byte>());
            return true;
        }

        public async Task<byte[]> GetBytes(string container, string path)
        {
            var file = FilePath(container, path);
            return File.Exists(file) ? await File.ReadAllBytesAsync(file) : null;
        }

        public async Task<string> GetText(string container, string path)
        {
            var file = FilePath(container, path);
            return File.Exists(file) ? await File.ReadAllTextAsync(file) : null;
        }

        public bool Exists(string container, string path) => File.Exists(FilePath(container, path));

        public void Delete(string container, string path)
        {
            var file = FilePath(container, path);
            if (File.Exists(file)) File.Delete(file);
        }

        /// <summary>Blob names may start with "/"; a name that would leave the folder is refused.</summary>
        private string FilePath(string container, string path)
        {
            var file = Path.GetFullPath(Path.Combine(_root, (container ?? "").Trim('/', '\\'), (path ?? "").TrimStart('/', '\\')));
            if (!file.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new ArgumentException($"Blob path '{container}/{path}' is outside the storage folder.");
            return file;
        }
    }
}
