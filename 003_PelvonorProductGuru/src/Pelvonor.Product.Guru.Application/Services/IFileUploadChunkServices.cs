/*
 * Contract for uploaded file chunks: store each chunk with its bytes, fetch and delete them, and
 * work on every chunk that shares a file identifier.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IFileUploadChunkServices
{
    Task<FileUploadChunk> Create(FileUploadChunk fileUploadChunk, byte[] file);

    Task<FileUploadChunk> GetById(Guid guid);

    Task<List<FileUploadChunk>> Get(Guid contactBotId);

    Task<List<FileUploadChunk>> GetByFileIdentifier(Guid fileIdentifier);

    Task<bool> Delete(Guid id);
    Task<byte[]> GetFile(Guid id);

    Task DeleteFile(Guid id);

    /// <summary>
    /// Takes a file identifier and returns a chunk record with bytes. ChunkCount and DeleteChunks
    /// key on the same identifier.
    /// </summary>
    Task<Tuple<FileUploadChunk, byte[]>> ProcessUnion(Guid fileIdentifier);
    Task<int> ChunkCount(Guid fileIdentifier);
    string GetFileUploadPath(FileUploadChunk fileUpload);
    Task DeleteChunks(Guid fileIdentifierId);
}
