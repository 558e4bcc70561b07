/*
 * Contract that runs OCR on one uploaded file, with optional forced reindexing.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application.OCRServices;

public interface IOcrProcessDocuments
{
    Task ProcessDocument(Guid idFile, bool forceReindex = false);
}
