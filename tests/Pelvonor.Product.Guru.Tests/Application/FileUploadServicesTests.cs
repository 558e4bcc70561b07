using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Microsoft.Extensions.Configuration;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;

namespace Pelvonor.Product.Guru.Tests.Application
{
    public class FileUploadServicesTests
    {
        private readonly FileUploadServices _services;
        private readonly Guid _botId = Guid.NewGuid();

        public FileUploadServicesTests()
        {
            // Each test instance gets its own temp folder for both the documents and the blobs.
            var folder = Path.Combine(Path.GetTempPath(), "guru-tests", Guid.NewGuid().ToString("N"));
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["CosmosDb:DataFolder"] = Path.Combine(folder, "cosmos"),
                ["Storage:Default:Folder"] = Path.Combine(folder, "blobs"),
                ["Blob:Container"] = "guru",
                ["Slot"] = "-tests",
            }).Build();
            _services = new FileUploadServices(new BlobService(configuration), new CosmosDbService<FileUpload>(configuration), configuration, new QueueService(configuration));
        }

        /// <summary>
        /// Every upload gets a new TenantId. Listing by bot id must not depend on the tenant.
        /// </summary>
        private Task<FileUpload> Upload(string name, string extension, string author = "ana@example.com") =>
            _services.Create(new FileUpload { FileName = name, Extension = extension, ContactBotId = _botId, Author = author, Country = "mx", TenantId = Guid.NewGuid() },
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("text of " + name)));

        [Fact]
        public async Task A_file_of_a_type_the_product_does_not_accept_is_refused()
        {
            // ThrowsAsync<Exception> passes only for exactly Exception, not a derived type.
            // Nothing may be stored for a refused file.
            await Assert.ThrowsAsync<Exception>(() => Upload("tool", "exe"));
            Assert.Empty(await _services.Get(_botId));
        }

        [Fact]
        public async Task The_files_table_pages_sorts_and_searches_the_bot_files()
        {
            foreach (var name in new[] { "delta", "alpha", "charlie", "bravo" }) await Upload(name, "TXT");
            await Upload("echo", "txt", author: "luis@example.com");

            // Pages start at zero. Sorted by name the files are alpha, bravo, charlie, delta,
            // echo; with a size of 2, Page 1 is charlie and delta.
            var page = await _services.Get(new TablePaginationState { ContactBotId = _botId, Page = 1, PageSize = 2, SortLabel = "FileName", SortDirection = SortDirection.Ascending });
            // "luis" appears only in echo's Author, so the search covers the author, not just the
            // file name.
            var search = await _services.Get(new TablePaginationState { ContactBotId = _botId, PageSize = 10, SearchText = "luis" });

            // Item1 is the total match count (5), not the size of the page.
            Assert.Equal(5, page.Item1);
            Assert.Equal(new[] { "charlie", "delta" }, page.Item2.Select(x => x.FileName));
            Assert.Equal("txt", page.Item2[0].Extension);
            Assert.Equal("echo", Assert.Single(search.Item2).FileName);
        }
    }
}
