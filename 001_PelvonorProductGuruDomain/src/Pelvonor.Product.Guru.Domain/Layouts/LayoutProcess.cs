/*
 * Stored record of an uploaded layout file, built on a Cosmos DB base type. It holds tenant scope,
 * file facts, authors, upload date, a Deleted flag, an int status and extra string pairs in
 * OtherData.
 */
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain.Layouts
{
    public class LayoutProcess : CosmosDbBase
    {
        public string AccountCode { get; set; }
        public Guid TenantId { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Held as a string, not as the LayoutType enum.
        /// </summary>
        public string LayoutType { get; set; }
        public string Extension { get; set; }
        public long Size { get; set; }
        public string Author { get; set; }
        public DateTime UploadDate { get; set; }
        public string Name { get; set; }
        public bool Deleted { get; set; }
        public int Status { get; set; }
        public string? LastAuthor { get; set; }
        public Dictionary<string, string> OtherData { get; set; }
    }
}
