// Stand-in for Azure OpenAI / the Azure.AI.OpenAI 1.0-beta client, which cannot be had here:
// gives a Semantic Kernel the stand-in model as its chat completion service, through the overload the project calls.

using System.Runtime.CompilerServices;
using Azure.AI.OpenAI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Services;

namespace Microsoft.SemanticKernel;

public static class StandInKernelBuilderExtensions
{
    public static IKernelBuilder AddAzureOpenAIChatCompletion(this IKernelBuilder builder, string deploymentName, OpenAIClient openAIClient)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(openAIClient);
        // Unlike the library, the client is checked but never called. Answers come from
        // StandInModel, not from Azure OpenAI.
        builder.Services.AddSingleton<IChatCompletionService>(new StandInChatCompletionService(deploymentName));
        return builder;
    }
}

/// <summary>Answers a rendered prompt (the chat history) with the stand-in model; execution settings are not read.</summary>
internal sealed class StandInChatCompletionService(string deploymentName) : IChatCompletionService
{
    public IReadOnlyDictionary<string, object> Attributes { get; } =
        new Dictionary<string, object> { [AIServiceExtensions.ModelIdKey] = deploymentName };

    public Task<IReadOnlyList<ChatMessageContent>> GetChatMessageContentsAsync(ChatHistory chatHistory,
        PromptExecutionSettings executionSettings = null, Kernel kernel = null, CancellationToken cancellationToken = default)
    {
        IReadOnlyList<ChatMessageContent> result = [new ChatMessageContent(AuthorRole.Assistant, Answer(chatHistory), deploymentName)];
        return Task.FromResult(result);
    }

    public async IAsyncEnumerable<StreamingChatMessageContent> GetStreamingChatMessageContentsAsync(ChatHistory chatHistory,
        PromptExecutionSettings executionSettings = null, Kernel kernel = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var chunk in StandInModel.Chunks(Answer(chatHistory)))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Yield();
            yield return new StreamingChatMessageContent(AuthorRole.Assistant, chunk, modelId: deploymentName);
        }
    }

    private static string Answer(ChatHistory chatHistory) =>
        StandInModel.Answer(chatHistory.Select(m => (m.Role == AuthorRole.User, m.Content)));
}
