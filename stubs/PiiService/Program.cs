// Stand-in for the Azure AI Language PII entity recognition endpoint, which cannot be had here:
// it finds e-mail addresses and phone numbers in the text it gets and answers in the shape PromptServices reads.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PiiService.StandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var patterns = new Dictionary<string, Regex>
            {
                ["Email"] = new(@"[\w.+-]+@[\w-]+(\.[\w-]+)+"),
                ["PhoneNumber"] = new(@"\+?\d[\d\s().-]{7,}\d"),
            };

            app.MapPost("/language/:analyze-text", async (HttpRequest request) =>
            {
                var input = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var documents = new JsonArray();
                foreach (var document in input?["analysisInput"]?["documents"]?.AsArray() ?? new JsonArray())
                {
                    var text = document?["text"]?.GetValue<string>() ?? string.Empty;
                    var redacted = text.ToCharArray();
                    var entities = new JsonArray();
                    foreach (var (category, pattern) in patterns)
                        foreach (Match match in pattern.Matches(text))
                        {
                            // Every entity here gets a fixed confidence of 0.9, and only these two
                            // regex categories are found, whereas Azure's model scores each match
                            // and recognizes many more categories, such as person names and
                            // addresses.
                            entities.Add(new JsonObject { ["text"] = match.Value, ["category"] = category, ["offset"] = match.Index, ["length"] = match.Length, ["confidenceScore"] = 0.9 });
                            for (var i = match.Index; i < match.Index + match.Length; i++) redacted[i] = '*';
                        }
                    documents.Add(new JsonObject { ["id"] = document?["id"]?.GetValue<string>(), ["redactedText"] = new string(redacted), ["entities"] = entities });
                }
                return Results.Json(new JsonObject { ["kind"] = "PiiEntityRecognitionResults", ["results"] = new JsonObject { ["documents"] = documents } });
            });

            app.Run();
        }
    }
}
