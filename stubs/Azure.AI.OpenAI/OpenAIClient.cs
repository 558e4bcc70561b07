// Stand-in for the Azure.AI.OpenAI 1.0-beta client (OpenAIClient) and the Azure OpenAI service behind it,
// which cannot be had here: no call leaves the process; StandInModel computes the results.

using System.Runtime.CompilerServices;
using Azure.Core;

namespace Azure.AI.OpenAI;

public class OpenAIClientOptions : ClientOptions
{
    public enum ServiceVersion
    {
        V2023_12_01_Preview = 1
    }

    public OpenAIClientOptions(ServiceVersion version = ServiceVersion.V2023_12_01_Preview) => Version = version;

    internal ServiceVersion Version { get; }
}

public class OpenAIClient
{
    public OpenAIClient(Uri endpoint, AzureKeyCredential keyCredential, OpenAIClientOptions options = null)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        ArgumentNullException.ThrowIfNull(keyCredential);
    }

    /// <summary>The answer is computed when called (from the messages as they are now) and handed out in chunks.</summary>
    public Task<StreamingResponse<StreamingChatCompletionsUpdate>> GetChatCompletionsStreamingAsync(
        ChatCompletionsOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        var answer = StandInModel.Answer(options.Messages.Select(m => (m is ChatRequestUserMessage, m.Content)));
        return Task.FromResult(new StreamingResponse<StreamingChatCompletionsUpdate>(Stream(answer, cancellationToken)));
    }

    public Task<Response<Embeddings>> GetEmbeddingsAsync(EmbeddingsOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        var dimensions = options.Dimensions ?? StandInModel.DefaultDimensions;
        var items = options.Input
            .Select(text => new EmbeddingItem(StandInModel.Embed(text, dimensions)))
            .ToList();
        return Task.FromResult(Response.FromValue(new Embeddings(items), null));
    }

    private static async IAsyncEnumerable<StreamingChatCompletionsUpdate> Stream(string answer,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var chunk in StandInModel.Chunks(answer))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Yield();
            yield return new StreamingChatCompletionsUpdate(chunk);
        }
    }
}
