namespace Pelvonor.Product.Guru.Application.Integrations;

public interface IIntegrationServices
{
    Task<byte[]> GetOcrFile(Guid fileUplaodedId);
    Task<bool> FileUplaodedFinished(Guid fileUplaodedId);
    Task<string> AnswerPromptWithoutRestriction(Guid botId, string prompt);
}
