/*
 * One chunk of a file upload. Each chunk repeats the file metadata alongside its own position and
 * bytes, and implements IDocumentReaderRange through a page range and a read-all flag.
 */
using System;
using Pelvonor.Product.Guru.Domain.Interfaces;

namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class FileUploadChunkRequest : IDocumentReaderRange
    {
        public Guid FileIdentifier { get; set; }
        public Guid ContactBotId { get; set; }
        public string? Author { get; set; }
        public string? FileName { get; set; }
        public long Size { get; set; }
        public string? Extension { get; set; }
        public bool SanitizeData { get; set; }
        public int ChunkNumber { get; set; }
        public int TotalChunks { get; set; }
        public bool IsFinalChunk { get; set; }
        public byte[]? ChunkData { get; set; }
        public int InitPage { get; set; }
        public int LastPage { get; set; }
        /// <summary>
        /// Defaults to false when the client omits it, leaving InitPage and LastPage as the only
        /// range given.
        /// </summary>
        public bool ReadAllDocument { get; set; } = false;
    }
}
