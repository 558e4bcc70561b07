/*
 * Contract that reads a PDF from a stream into an OcrResult.
 */
using Pelvonor.Product.Guru.Domain.OCR;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public interface IPdfDocumentServices
{
    Task<OcrResult> Process(Stream file, FileUpload doc);
}
