// Stand-in for the Azure.AI.OpenAI 1.0-beta client (embedding types) and the Azure OpenAI service behind it,
// which cannot be had here: only the members the project calls.

namespace Azure.AI.OpenAI;

public class EmbeddingsOptions
{
    public EmbeddingsOptions()
    {
    }

    public EmbeddingsOptions(string deploymentName, IEnumerable<string> input)
    {
        ArgumentNullException.ThrowIfNull(input);
        DeploymentName = deploymentName;
        Input = new List<string>(input);
    }

    public string DeploymentName { get; set; }
    public IList<string> Input { get; } = new List<string>();
    public int? Dimensions { get; set; }
}

public class Embeddings
{
    internal Embeddings(IReadOnlyList<EmbeddingItem> data) => Data = data;

    public IReadOnlyList<EmbeddingItem> Data { get; }
}

public class EmbeddingItem
{
    internal EmbeddingItem(ReadOnlyMemory<float> embedding) => Embedding = embedding;

    public ReadOnlyMemory<float> Embedding { get; }
}
