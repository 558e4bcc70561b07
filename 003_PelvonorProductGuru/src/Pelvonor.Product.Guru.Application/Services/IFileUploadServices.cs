/*
 * Contract for uploaded files: store them with their content, fetch their records and bytes,
 * publish them, and report total size per bot.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface IFileUploadServices
{
    Task<FileUpload> Create(FileUpload fileUpload, string fileContent);

    Task<FileUpload> GetById(Guid guid);

    Task<FileUpload> GetByExternalId(Guid externalId);

    /// <summary>
    /// There are three Get overloads: by bot with an option to include deleted files, by bot with a
    /// take limit, or by pagination state. The last returns the total count along with the page.
    /// </summary>
    Task<List<FileUpload>> Get(Guid contactBotId, bool includeDeleted = false);

    Task<List<FileUpload>> Get(Guid contactBotId, int take);
    Task<Tuple<int, List<FileUpload>>> Get(Domain.APIModels.TablePaginationState state);

    Task<FileUpload> Update(FileUpload file);

    Task<bool> Delete(Guid id);

    Task UpdatePublish(Guid id, bool publish);

    /// <summary>
    /// With metadata left false by default, it returns the record together with its bytes. GetFiles
    /// does the same for a set of ids.
    /// </summary>
    Task<Tuple<FileUpload, byte[]>> GetFile(Guid id, bool metadata = false);

    Task<List<Tuple<FileUpload, byte[]>>> GetFiles(IEnumerable<Guid> fileIds, bool metadata = false);

    Task<List<FileUpload>> GetAllFiles();
    string GetFileUploadPath(FileUpload fileUpload);

    Task<double> GetTotalDocumentsSize(Guid contactBotId);
}
