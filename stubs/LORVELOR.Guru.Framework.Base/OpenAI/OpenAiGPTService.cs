// Replacement for the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: the GPT service
// the project calls, over the stand-in Azure OpenAI client (stubs/Azure.AI.OpenAI), which computes its answers locally.

using Azure;
using Azure.AI.OpenAI;
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;

public interface IOpenAiGPTService
{
    Task<StreamingResponse<StreamingChatCompletionsUpdate>> StreamChatCompletions(ChatCompletionRequest request);
    Task<Response<Embeddings>> GetEmbeddingsAsync(EmbeddingRequest request);
}

public class OpenAiGPTService : IOpenAiGPTService
{
    private readonly OpenAIClient _client;

    /// <summary>The model's address and key are read from the two settings named.</summary>
    public OpenAiGPTService(IConfiguration configuration, string urlConfigKey, string apiKeyConfigKey)
    {
        _client = new OpenAIClient(new Uri(configuration[urlConfigKey]), new AzureKeyCredential(configuration[apiKeyConfigKey]));
    }

    public Task<StreamingResponse<StreamingChatCompletionsUpdate>> StreamChatCompletions(ChatCompletionRequest request)
    {
        request.Options.DeploymentName ??= request.Model;
        return _client.GetChatCompletionsStreamingAsync(request.Options);
    }

    public Task<Response<Embeddings>> GetEmbeddingsAsync(EmbeddingRequest request) =>
        _client.GetEmbeddingsAsync(request.Options);
}

public class ChatCompletionRequest
{
    public string Model { get; set; }
    public ChatCompletionsOptions Options { get; set; }
}

public class EmbeddingRequest
{
    public EmbeddingsOptions Options { get; set; }
}
