/*
 * Contract that reads an xlsx stream and its upload record into an OcrResult.
 */
using Pelvonor.Product.Guru.Domain.OCR;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public interface IXlsxDocumentServices
{
    Task<OcrResult> Process( Stream stream, FileUpload doc);
}
