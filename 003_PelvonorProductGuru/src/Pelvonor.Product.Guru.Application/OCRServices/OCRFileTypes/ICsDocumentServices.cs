/*
 * Contract that turns a document's bytes and upload record into an OcrResult.
 */
using Pelvonor.Product.Guru.Domain.OCR;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application.OCRServices.OCRFileTypes;

public interface ICsDocumentServices
{
    Task<OcrResult> Process(byte[] documentBytes, FileUpload doc);
}
