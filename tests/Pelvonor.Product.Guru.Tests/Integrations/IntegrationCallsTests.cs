using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Pelvonor.Product.Guru.Tests.Api;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Integrations
{
    /// <summary>The API's calls for other systems, against an indexed .txt file of a bot.</summary>
    public class IntegrationCallsTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// The two texts share no subject, so a word from one in an answer shows which file it came
        /// from.
        /// </summary>
        private const string Manual = "The zephyr valve opens at forty bars. Lubricate the zephyr valve with blue grease every spring.";
        private const string Other = "The cafeteria serves tacos on Fridays and soup on Mondays.";
        private readonly ApiFactory _api;

        public IntegrationCallsTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>A bot with two indexed .txt files (the manual and another one); returns the client, the bot id and the manual's id.</summary>
        private async Task<(HttpClient Client, Guid BotId, Guid ManualId)> BotWithIndexedFiles()
        {
            var client = await _api.SignedIn(ApiFactory.Admin);
            // A six-character random suffix keeps bot names apart across the tests sharing the
            // factory.
            var bot = await Read(client.PostAsJsonAsync("/api/bot/create", new { Name = "Valves " + Guid.NewGuid().ToString("N")[..6], Alias = "Valves", Description = "Valves", Owner = ApiFactory.Admin, AccuracyLevel = 2 }), "Bot");
            var botId = bot.GetProperty("Id").GetGuid();
            var manualId = await Uploaded(client, botId, "manual", "txt", Encoding.UTF8.GetBytes(Manual));
            // The cafeteria file only gives the bot a second file that must not leak into answers
            // about the manual.
            await Uploaded(client, botId, "cafeteria", "txt", Encoding.UTF8.GetBytes(Other));
            return (client, botId, manualId);
        }

        [Fact]
        public async Task A_question_about_one_file_is_answered_in_the_response_from_that_file_only()
        {
            var (client, _, manualId) = await BotWithIndexedFiles();

            var answer = (await Read(client.PostAsJsonAsync("/api/prompt/AnswerFromFile", new { FileUploadId = manualId, Prompt = "When does the zephyr valve open?", Source = "tests" }), "Data")).GetString();

            Assert.Contains("forty bars", answer);
            // A cafeteria word here would mean the answer drew on the bot's other file.
            Assert.DoesNotContain("tacos", answer);
        }

        [Fact]
        public async Task A_bot_answers_without_restriction_and_a_finished_file_gives_its_read_text()
        {
            var (client, botId, manualId) = await BotWithIndexedFiles();

            var answer = (await Read(client.PostAsJsonAsync($"/api/integration/answer?botId={botId}", "What about the zephyr valve?"), "Data")).GetString();
            // ocrFile returns the read text base64-encoded under "File".
            var read = Encoding.UTF8.GetString(Convert.FromBase64String((await Read(client.GetAsync($"/api/integration/ocrFile?fileUploadId={manualId}"), "File")).GetString()));

            Assert.Contains("zephyr valve", answer);
            Assert.True((await Read(client.GetAsync($"/api/integration/fileUploadedFinished?fileUploadId={manualId}"), "Success")).GetBoolean());
            Assert.Contains("blue grease", read);
        }

        [Fact]
        public async Task A_kernel_function_runs_over_the_read_text_of_the_file_and_returns_the_model_answer()
        {
            var (client, _, manualId) = await BotWithIndexedFiles();

            var result = (await Read(client.PostAsJsonAsync("/api/semantic/executeFunction", new
            {
                FileUploadId = manualId,
                AboutData = "valves",
                Prompt = "How often is the zephyr valve lubricated?",
                Source = "tests",
                FunctionProperties = new { Description = "Answers from the context", PromptTemplate = "How often is the zephyr valve lubricated? ", MaxTokenResponse = 200 }
            }), "Data")).GetString();

            // Only the presence of the file's id is checked, not the model's wording.
            Assert.Contains(manualId.ToString(), result);
        }

        [Fact]
        public async Task Questions_on_a_file_get_one_value_each_taken_from_its_text()
        {
            var (client, _, manualId) = await BotWithIndexedFiles();
            // Random keys let each answer be matched to its question in the returned key/value
            // pairs.
            var (opens, grease) = (Guid.NewGuid(), Guid.NewGuid());

            var data = await Read(client.PostAsJsonAsync("/api/semantic/QandA", new
            {
                FileUploadId = manualId,
                AboutData = "valves",
                Source = "tests",
                Questions = new Dictionary<Guid, string> { [opens] = "At what pressure does the zephyr valve open?", [grease] = "Which grease is used?" }
            }), "Data");

            var values = data.EnumerateArray().ToDictionary(x => x.GetProperty("Key").GetGuid(), x => x.GetProperty("Value").GetString());
            Assert.Contains("forty bars", values[opens]);
            Assert.Contains("blue grease", values[grease]);
        }

        [Fact]
        public async Task A_prompt_evaluated_over_its_files_gives_a_round_per_iteration_with_an_improved_prompt()
        {
            var (client, _, manualId) = await BotWithIndexedFiles();

            // iterations=2 must give exactly two rounds. Values maps each file id to the value its
            // answer should contain.
            var rounds = (await Read(client.PostAsJsonAsync("/api/semantic/evaluatePrompt?iterations=2", new
            {
                AboutData = "valves",
                Prompt = "How is the valve lubricated?",
                ConfigMetadataId = Guid.NewGuid(),
                Source = "tests",
                Values = new Dictionary<Guid, string> { [manualId] = "blue grease" }
            }), "Data")).EnumerateArray().ToList();

            Assert.Equal([1, 2], rounds.Select(r => r.GetProperty("Iteration").GetInt32()));
            // Even the first round already carries a prompt changed from the one sent.
            Assert.NotEqual("How is the valve lubricated?", rounds[0].GetProperty("Prompt").GetString());
            Assert.Contains("blue grease", rounds[1].GetProperty("NewPromptResults")[0].GetProperty("ObteinedValue").GetString());
        }
    }
}
