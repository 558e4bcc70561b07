/*
 * Picks one of several Azure OpenAI credential sets at random on each request and returns a client
 * object built for it, creating that object only the first time its credential is drawn. The
 * constructor reads two JSON lists of credentials from configuration, one for completions and one
 * for embeddings. Each Get method draws a random Id between 1 and the size of the matching list,
 * returns the cached object for that Id if there is one, and otherwise builds it from the
 * credential with that Id. Kernels and completion services both draw from the completion list but
 * are cached in separate dictionaries.
 */
using Azure.AI.OpenAI;
using Microsoft.Extensions.Configuration;
using Microsoft.SemanticKernel;
using Newtonsoft.Json;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;
using Azure;

namespace Pelvonor.Product.Guru.Application;

public class OpenAiMultiConnectionServices : IOpenAiMultiConnectionServices
{
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Keyed by the drawn Id as a string, so each dictionary holds at most one entry per credential
    /// Id for the life of this instance.
    /// </summary>
    private readonly Dictionary<string, OpenAiKernelData> _kernels = new();
    private readonly Dictionary<string, OpenAiGptServiceData> _completionServices = new();
    private readonly Dictionary<string, OpenAiGptServiceData> _embeddingsServices = new();

    /// <summary>
    /// These stay empty unless the constructor finds JSON in configuration. Entries are looked up
    /// by their Id property, not by their position in the list.
    /// </summary>
    private readonly List<OpenAiCredentialData> _credentialsForCompletions = new();
    private readonly List<OpenAiCredentialData> _credentialsForEmbeddings = new();

    public OpenAiMultiConnectionServices(IConfiguration configuration)
    {
        _configuration = configuration;

        var jsonCredentialsForEmbeddings = _configuration["AzureOpenAI:Embeddings:Credentials"];
        // A missing or empty setting keeps the empty list from the field initializer.
        if (!string.IsNullOrEmpty(jsonCredentialsForEmbeddings))
            _credentialsForEmbeddings =
                JsonConvert.DeserializeObject<List<OpenAiCredentialData>>(jsonCredentialsForEmbeddings);

        var jsonCredentialsForCompletions = _configuration["AzureOpenAI:Completion:Credentials"];
        if (!string.IsNullOrEmpty(jsonCredentialsForCompletions))
            _credentialsForCompletions =
                JsonConvert.DeserializeObject<List<OpenAiCredentialData>>(jsonCredentialsForCompletions);
    }

    public Task<OpenAiKernelData> GetKernel(string source = null)
    {
        return Task.FromResult(LoadBalancerOpenAiKernelData());
    }

    public OpenAiGptServiceData GetCompletionService(string source = null)
    {
        return LoadBalancerGptCompletionService();
    }


    public OpenAiGptServiceData GetEmbeddingsService(string source = null)
    {
        return LoadBalancerGptEmbeddingsService();
    }

    private OpenAiKernelData LoadBalancerOpenAiKernelData()
    {
        // With three credentials this calls Random.Next(1, 4), which yields 1, 2 or 3. A
        // credential is only used when its Id equals the number drawn.
        var rnd = GetRandomNumber(1, _credentialsForCompletions.Count);

        if (_kernels.TryGetValue(rnd.ToString(), out var openAiKernelData)) return openAiKernelData;

        var clientOptions = new OpenAIClientOptions(OpenAIClientOptions.ServiceVersion.V2023_12_01_Preview);

        // Client calls are retried up to three times, with a five-minute network timeout.
        clientOptions.Retry.MaxRetries = 3;
        clientOptions.Retry.NetworkTimeout = TimeSpan.FromMinutes(5);

        var credential = _credentialsForCompletions.FirstOrDefault(x => x.Id == rnd);
        var client = new OpenAIClient(new Uri(credential.Url), new AzureKeyCredential(credential.Key), clientOptions);
        var builder = Kernel.CreateBuilder();
        builder.AddAzureOpenAIChatCompletion(credential.Model, client);

        _kernels[rnd.ToString()] = new OpenAiKernelData
        {
            Kernel = builder.Build(),
            Model = credential.Model
        };

        return _kernels[rnd.ToString()];
    }

    private OpenAiGptServiceData LoadBalancerGptCompletionService()
    {
        var rnd = GetRandomNumber(1, _credentialsForCompletions.Count);

        if (_completionServices.TryGetValue(rnd.ToString(), out var openAiGptServiceData)) return openAiGptServiceData;

        var credential = _credentialsForCompletions.FirstOrDefault(x => x.Id == rnd);

        // The URL and key are written into the shared configuration under Id-specific keys. The
        // service below receives the configuration together with those key names.
        _configuration["OpenAI:Completion:" + rnd + ":ApiUrl"] = credential.Url;
        _configuration["OpenAI:Completion:" + rnd + ":ApiKey"] = credential.Key;

        _completionServices[rnd.ToString()] = new OpenAiGptServiceData
        {
            Service = new OpenAiGPTService(_configuration, "OpenAI:Completion:" + rnd + ":ApiUrl",
                $"OpenAI:Completion:" + rnd + ":ApiKey"),
            Model = credential.Model,
            EmbeddingsModel = credential.EmbeddingsModel
        };

        return _completionServices[rnd.ToString()];
    }

    private OpenAiGptServiceData LoadBalancerGptEmbeddingsService()
    {
        // Embeddings draw from their own list, so the Ids they use do not depend on the completion
        // credentials.
        var rnd = GetRandomNumber(1, _credentialsForEmbeddings.Count);

        if (_embeddingsServices.TryGetValue(rnd.ToString(), out var openAiGptServiceData)) return openAiGptServiceData;

        var credential = _credentialsForEmbeddings.FirstOrDefault(x => x.Id == rnd);

        _configuration["OpenAI:Embeddings:" + rnd + ":ApiUrl"] = credential.Url;
        _configuration["OpenAI:Embeddings:" + rnd + ":ApiKey"] = credential.Key;

        _embeddingsServices[rnd.ToString()] = new OpenAiGptServiceData
        {
            Service = new OpenAiGPTService(_configuration, "OpenAI:Embeddings:" + rnd + ":ApiUrl",
                $"OpenAI:Embeddings:" + rnd + ":ApiKey"),
            Model = credential.Model,
            EmbeddingsModel = credential.EmbeddingsModel
        };

        return _embeddingsServices[rnd.ToString()];
    }

    private static int GetRandomNumber(int min, int max)
    {
        var rng = new Random();
        // Random.Next excludes its upper bound, so max + 1 lets max itself be drawn.
        return rng.Next(min, max + 1);
    }
}

public class OpenAiKernelData
{
    public Kernel Kernel { get; set; }
    public string Model { get; set; }
}

/// <summary>
/// Carries a service together with both model names copied from the chosen credential.
/// </summary>
public class OpenAiGptServiceData
{
    public IOpenAiGPTService Service { get; set; }
    public string Model { get; set; }
    public string EmbeddingsModel { get; set; }
}

/// <summary>
/// One entry of the JSON credential lists, matched by Id against the random number.
/// </summary>
public class OpenAiCredentialData
{
    public int Id { get; set; }
    public string Key { get; set; }
    public string Url { get; set; }
    public string? Model { get; set; }
    public string? EmbeddingsModel { get; set; }
}
