// Stand-in for the Azure.AI.OpenAI 1.0-beta client (chat types) and the Azure OpenAI service behind it,
// which cannot be had here: only the members the project calls.

namespace Azure.AI.OpenAI;

public class ChatCompletionsOptions
{
    public IList<ChatRequestMessage> Messages { get; } = new List<ChatRequestMessage>();
    public float? Temperature { get; set; }
    public int? ChoiceCount { get; set; }
    public int? MaxTokens { get; set; }
    public string DeploymentName { get; set; }
}

public abstract class ChatRequestMessage
{
    protected ChatRequestMessage(string content) => Content = content;

    public string Content { get; }
}

public class ChatRequestUserMessage(string content) : ChatRequestMessage(content);

public class ChatRequestAssistantMessage(string content) : ChatRequestMessage(content);

public class StreamingChatCompletionsUpdate
{
    internal StreamingChatCompletionsUpdate(string contentUpdate) => ContentUpdate = contentUpdate;

    public string ContentUpdate { get; }
}

public class StreamingResponse<T>
{
    private readonly IAsyncEnumerable<T> _values;

    internal StreamingResponse(IAsyncEnumerable<T> values) => _values = values;

    public IAsyncEnumerable<T> EnumerateValues() => _values;
}
