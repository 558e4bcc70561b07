
/*
 * Contract that hands out an OpenAI kernel, completion service or embeddings service. Each can be
 * picked by an optional source name.
 */
namespace Pelvonor.Product.Guru.Application
{
    public interface IOpenAiMultiConnectionServices
    {
        Task<OpenAiKernelData> GetKernel(string? source = null);

        OpenAiGptServiceData GetCompletionService(string? source = null);

        OpenAiGptServiceData GetEmbeddingsService(string? source = null);
    }
}
