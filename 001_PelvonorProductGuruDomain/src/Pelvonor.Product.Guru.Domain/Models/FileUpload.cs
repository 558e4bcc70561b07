using Pelvonor.Product.Guru.Domain.Interfaces;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    /// <summary>
    /// Metadata for one uploaded knowledge file. It also carries the page range to read, through
    /// IDocumentReaderRange.
    /// </summary>
    public class FileUpload : CosmosDbBase, IDocumentReaderRange
    {
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string Author { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        public string Extension { get; set; }
        public int BlockCount { get; set; }
        public string CheckSum { get; set; }
        public int Status { get; set; }
        public bool Live { get; set; }
        public Guid ContactBotId { get; set; }
        public string ContactBotName { get; set; }
        public bool Deleted { get; set; }
        public bool SanitizeData { get; set; }
        public bool Indexing { get; set; }
        public bool SpliteRangePageCompleted { get; set; }
        public int InitPage { get; set; }
        public int LastPage { get; set; }
        public bool ReadAllDocument { get; set; }
        public int IndexVersion { get; set; } = 0;
        public Guid? ExternalId { get; set; } //Identificador para ssitemas externos
        public string DataDescriptor { get; set; }
        /// <summary>
        /// Nullable: a file may have no tags at all.
        /// </summary>
        public List<Tag>? Tags { get; set; }
    }

    /// <summary>
    /// One piece of a split upload. FileIdentifier ties all chunks of one file together, and
    /// IsFinalChunk marks the last one.
    /// </summary>
    public class FileUploadChunk : CosmosDbBase, IDocumentReaderRange
    {
        public Guid FileIdentifier { get; set; }
        public Guid ContactBotId { get; set; }
        public string Author { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        public string Extension { get; set; }
        public bool SanitizeData { get; set; }
        public int ChunkNumber { get; set; }
        public int TotalChunks { get; set; }
        public bool IsFinalChunk { get; set; }
        public int InitPage { get; set; }
        public int LastPage { get; set; }
        public bool ReadAllDocument { get; set; }
    }
}
