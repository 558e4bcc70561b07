/*
 * Contract for integration calls: fetch a file's OCR output, mark an upload finished, and answer a
 * bot prompt.
 */
namespace Pelvonor.Product.Guru.Application.Integrations;

public interface IIntegrationServices
{
    Task<byte[]> GetOcrFile(Guid fileUploadId);
    Task<bool> FileUploadedFinished(Guid fileUploadId);
    Task<string> AnswerPromptWithoutRestriction(Guid botId, string prompt);
}
