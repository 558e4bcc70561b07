extern alias Chat;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.SignalR;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using static Pelvonor.Product.Guru.Tests.Api.ApiFactory;

namespace Pelvonor.Product.Guru.Tests.Api
{
    /// <summary>[chat] Chatting with a bot over its knowledge files; the answer streams through the hub to the token that logged in.</summary>
    public class ChatJobTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// Invented facts, so the quoted answers can only come from these files.
        /// </summary>
        private const string Zorblax = "The Zorblax fruit grows only on the floating islands of Quenmar. Zorblax juice is brewed into a drink called Humbrew.";
        private const string Plinthorn = "The Plinthorn beetle lives in the copper caves of Vodramel and glows green when frightened.";

        private readonly ApiFactory _api;

        public ChatJobTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>The test server, or, while Down, no answer at all: the requests under way are cut and new ones fail, as with a server that stopped.</summary>
        private class Reachability
        {
            /// <summary>
            /// Replaced when Down is set false, so cancelling cuts only the requests that began
            /// before.
            /// </summary>
            private CancellationTokenSource _cut = new();
            /// <summary>
            /// A public field, so Interlocked can increment it by reference.
            /// </summary>
            public int RefusedNegotiations;

            public bool Down
            {
                set
                {
                    // There is no getter: true cancels every request under way, and false starts a
                    // new period.
                    if (value) _cut.Cancel();
                    else _cut = new CancellationTokenSource();
                }
            }

            public HttpMessageHandler Handler(HttpMessageHandler server) => new Cut(this, server);

            private class Cut(Reachability reachability, HttpMessageHandler server) : DelegatingHandler(server)
            {
                protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                {
                    // Read once, so a request belongs to one period even if Down changes while it
                    // runs.
                    var cut = reachability._cut;
                    try
                    {
                        // A request begun while down fails at once.
                        cut.Token.ThrowIfCancellationRequested();
                        // Either the caller's cancellation or the cut ends the request.
                        using var both = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cut.Token);
                        return await base.SendAsync(request, both.Token);
                    }
                    catch (OperationCanceledException) when (cut.IsCancellationRequested)
                    {
                        // Counts refused negotiations: the restart attempts the test waits for.
                        if (request.RequestUri!.AbsolutePath.EndsWith("/negotiate")) Interlocked.Increment(ref reachability.RefusedNegotiations);
                        // Thrown as a failed connection, not a cancellation, as when the server
                        // stopped.
                        throw new HttpRequestException("The server cannot be reached.");
                    }
                }
            }
        }

        [Fact]
        public async Task The_chats_hub_connection_comes_back_when_the_api_is_reachable_again_after_closing_while_it_was_not()
        {
            new CircuitState().CreateInboundActivityHandler(_ => Task.CompletedTask)(null); // this test's own token, as a circuit has
            var api = new Reachability();
            await using var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(_api.Server.BaseAddress, "chathub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => api.Handler(_api.Server.CreateHandler());
                })
                .Build();
            // Constructed for its effect on the hub connection; the test reads nothing from it.
            new HubConnectionContainer(hub);
            await hub.StartAsync();

            api.Down = true;
            // Waits up to 15 s for one refused negotiation. That shows the connection closed and a
            // restart was tried while the API was down.
            for (var i = 0; i < 150 && api.RefusedNegotiations == 0; i++)
                await Task.Delay(100);
            api.Down = false;
            // Up to 15 s for the connection to come back.
            for (var i = 0; i < 150 && hub.State != HubConnectionState.Connected; i++)
                await Task.Delay(100);

            Assert.Equal(HubConnectionState.Connected, hub.State);
        }

        /// <summary>A bot with one .txt file per (name, text, tags, published), each indexed by the queue consumer (a published one as live).</summary>
        private static async Task<Guid> BotWithFiles(HttpClient admin, bool allowAnonymous, params (string Name, string Text, object[] Tags, bool Live)[] files)
        {
            var bot = (await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Lore", Owner = ApiFactory.Admin, KnowledgeBaseResponse = true, AllowAnonymous = allowAnonymous }), "Bot")).GetProperty("Id").GetGuid();
            foreach (var file in files)
                await Uploaded(admin, bot, file.Name, "txt", Encoding.UTF8.GetBytes(file.Text), file.Live, file.Tags);
            return bot;
        }

        /// <summary>The answer as the API returns it when generation ends.</summary>
        private static async Task<string> Answer(HttpClient caller, Guid bot, string prompt, bool playground = false, object[] filterAllTags = null, object[] filterAnyTags = null, object[] messages = null) =>
            (await Read(caller.PostAsJsonAsync("/api/prompt/Answer", new { Prompt = prompt, ContactBotId = bot, MessageId = Guid.NewGuid(), Playground = playground, FilterAllTags = filterAllTags, FilterAnyTags = filterAnyTags, Messages = messages ?? [] }), "Data")).GetString();

        /// <summary>A hub client of the test server, logged in with the caller's token, collecting what ReceiveMessage brings for one message.</summary>
        private async Task<(HubConnection Hub, StringBuilder Received, TaskCompletionSource Ended)> LoggedInHub(string token, Guid messageId)
        {
            var hub = new HubConnectionBuilder()
                .WithUrl(new Uri(_api.Server.BaseAddress, "chathub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => _api.Server.CreateHandler();
                })
                .Build();
            var received = new StringBuilder();
            var ended = new TaskCompletionSource();
            hub.On<string, Guid>("ReceiveMessage", (chunk, id) =>
            {
                // Chunks of other messages are ignored; the chunk holding "[End Message]" is the
                // last.
                if (id != messageId) return;
                received.Append(chunk);
                if (chunk.Contains("[End Message]")) ended.TrySetResult();
            });
            await hub.StartAsync();
            await hub.InvokeAsync("Login", token, "ChatBot");
            return (hub, received, ended);
        }

        [Fact]
        public async Task An_answer_reaches_the_hub_client_registered_for_the_token()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await BotWithFiles(admin, false, ("zorblax", Zorblax, [], true));
            var messageId = Guid.NewGuid();
            var (hub, received, ended) = await LoggedInHub(admin.DefaultRequestHeaders.Authorization!.Parameter, messageId);

            // The reply of the POST isn't checked; the streamed chunks are.
            await Read(admin.PostAsJsonAsync("/api/prompt/Answer", new { Prompt = "What drink is brewed from Zorblax juice?", ContactBotId = bot, MessageId = messageId, Messages = Array.Empty<object>() }), "Data");
            await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await hub.DisposeAsync();

            Assert.Contains("What drink is brewed from Zorblax juice?", received.ToString());
            // Sources are quoted as "[file name, page n]".
            Assert.Contains("[zorblax, page 1]", received.ToString());
            Assert.Contains("Humbrew", received.ToString());
        }

        [Fact]
        public async Task The_embedded_anonymous_conversation_is_answered_only_for_a_bot_that_allows_it()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var open = await BotWithFiles(admin, true, ("zorblax", Zorblax, [], true));
            var closed = await BotWithFiles(admin, false, ("zorblax", Zorblax, [], true));
            // Requested without any sign-in; only a bot that allows anonymous chat gets a token.
            var token = (await Read(_api.CreateClient().GetAsync($"/api/auth/anonymousToken?botId={open}"), "Token")).GetString();
            var visitor = _api.CreateClient();
            visitor.DefaultRequestHeaders.Authorization = new("Bearer", token);
            var messageId = Guid.NewGuid();
            var (hub, received, ended) = await LoggedInHub(token, messageId);

            await Read(visitor.PostAsJsonAsync("/api/prompt/AnswerEmbeddedAnonymous", new { Prompt = "Where does the Zorblax fruit grow?", ContactBotId = open, MessageId = messageId, Messages = Array.Empty<object>() }), "Data");
            await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await hub.DisposeAsync();

            Assert.Contains("floating islands of Quenmar", received.ToString());
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().GetAsync($"/api/auth/anonymousToken?botId={closed}")).StatusCode);
            // The open bot's token used against the closed bot is refused with 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await visitor.PostAsJsonAsync("/api/prompt/AnswerEmbeddedAnonymous", new { Prompt = "Where does the Zorblax fruit grow?", ContactBotId = closed, MessageId = Guid.NewGuid() })).StatusCode);
        }

        [Fact]
        public async Task Retrieval_takes_unpublished_files_only_in_the_playground_and_keeps_to_the_tags_asked_for()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await BotWithFiles(admin, false,
                ("zorblax", Zorblax, [new { Key = "area", Value = "islands" }], true),
                ("plinthorn", Plinthorn, [], false));
            const string question = "Where do the Zorblax fruit and the Plinthorn beetle live?";
            async Task<string[]> Quoted(bool playground, object[] filterAllTags = null, object[] filterAnyTags = null)
            {
                var answer = await Answer(admin, bot, question, playground, filterAllTags, filterAnyTags);
                return new[] { "plinthorn", "zorblax" }.Where(file => answer.Contains($"[{file}, page")).ToArray();
            }

            // Outside the playground only the published file is quoted.
            Assert.Equal(["zorblax"], await Quoted(false));
            // In the playground the unpublished file is quoted too.
            Assert.Equal(["plinthorn", "zorblax"], await Quoted(true));
            Assert.Equal(["zorblax"], await Quoted(true, filterAllTags: [new { Key = "area", Value = "islands" }]));
            // An empty FilterAllTags is not "no filter": only the untagged file is kept.
            Assert.Equal(["plinthorn"], await Quoted(true, filterAllTags: []));
            // No file carries the asked tag, so nothing is quoted.
            Assert.Empty(await Quoted(true, filterAnyTags: [new { Key = "area", Value = "caves" }]));
        }

        [Fact]
        public async Task The_previous_messages_go_along_until_they_pass_the_token_limit()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await BotWithFiles(admin, false, ("zorblax", Zorblax, [], true));
            async Task<string> MasterPromptWith(string previousQuestion)
            {
                // A new Guid makes the prompt unique, so its stored record can be told from
                // earlier ones.
                var prompt = "Follow-up " + Guid.NewGuid() + ": where is Humbrew brewed?";
                // AuthorType 2 is written into the master prompt as "User:", as the assertion
                // below reads.
                await Answer(admin, bot, prompt, messages: [new { ContactUserId = bot, AuthorType = 2, Message = previousQuestion, CreatedAt = DateTime.UtcNow }]);
                for (var i = 0; i < 100; i++)
                {
                    var stored = (await Read(admin.GetAsync("/api/reports/getPromptData?botName=Lore"), "Data")).EnumerateArray().FirstOrDefault(x => x.GetProperty("Prompt").GetString() == prompt);
                    if (stored.ValueKind == JsonValueKind.Object)
                        return stored.GetProperty("MasterPrompt").GetString();
                    await Task.Delay(100);
                }
                // Gives up after about 10 s of polling.
                throw new TimeoutException("no prompt data stored");
            }

            Assert.Contains("User:Where does the Zorblax fruit grow?", await MasterPromptWith("Where does the Zorblax fruit grow?"));
            // 100 copies of a 22-character sentence, 2,200 characters more. The message is then
            // over the limit and left out whole.
            var longQuestion = "Where does the Zorblax fruit grow? " + string.Concat(Enumerable.Repeat("Tell me every detail. ", 100));
            Assert.DoesNotContain("User:Where does the Zorblax fruit grow?", await MasterPromptWith(longQuestion));
        }

        [Fact]
        public async Task A_deleted_bot_is_no_longer_open_to_the_anonymous_conversation()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = (await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Gone", Owner = ApiFactory.Admin, Embeded = true, AllowAnonymous = true }), "Bot")).GetProperty("Id").GetGuid();
            var visitor = _api.CreateClient();
            visitor.DefaultRequestHeaders.Authorization = new("Bearer", (await Read(_api.CreateClient().GetAsync($"/api/auth/anonymousToken?botId={bot}"), "Token")).GetString());

            await Read(admin.GetAsync($"/api/bot/delete?botId={bot}"), "Success");

            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().GetAsync($"/api/auth/anonymousToken?botId={bot}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _api.CreateClient().GetAsync($"/api/bot/GetEmbeddedAnonymousById?botId={bot}")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await visitor.PostAsJsonAsync("/api/prompt/AnswerEmbeddedAnonymous", new { Prompt = "Hello?", ContactBotId = bot, MessageId = Guid.NewGuid() })).StatusCode);
        }

        [Fact]
        public async Task A_bot_that_blocks_private_data_still_answers_when_the_check_service_answers_with_an_error()
        {
            await using var refusing = await Refusing();
            // A second host over the same data folders whose PiiCheck URL points at the server
            // that always answers 401.
            await using var api = _api.WithWebHostBuilder(b => b.UseSetting("PiiCheck:Url", refusing.Urls.First() + "/language/:analyze-text?api-version=2022-10-01-preview"));
            var admin = await _api.SignedIn(ApiFactory.Admin);
            // The token comes from the first host and is used against the second, which shares its
            // sessions through the data folders.
            admin = new HttpClient(api.Server.CreateHandler()) { BaseAddress = api.Server.BaseAddress, DefaultRequestHeaders = { Authorization = admin.DefaultRequestHeaders.Authorization } };
            var bot = (await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Careful", Owner = ApiFactory.Admin, BlockPrivateData = true }), "Bot")).GetProperty("Id").GetGuid();

            // The check fails, yet the bot still answers with the question in the reply.
            Assert.Contains("Where does the Zorblax fruit grow?", await Answer(admin, bot, "Where does the Zorblax fruit grow?"));
        }

        [Fact]
        public async Task The_omnibot_is_given_the_most_recent_of_the_previous_messages()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = (await Read(admin.PostAsJsonAsync("/api/bot/create", new { Name = "Omnibot", Owner = ApiFactory.Admin }), "Bot")).GetProperty("Id").GetGuid();
            var start = DateTime.UtcNow.AddHours(-1);
            // Six user messages, then the newest one from the bot (AuthorType 0), which alone
            // carries the fact the answer needs.
            var messages = Enumerable.Range(1, 6).Select(i => (object)new { ContactUserId = bot, AuthorType = 2, Message = $"Earlier remark number {i}.", CreatedAt = start.AddMinutes(i) })
                .Append(new { ContactUserId = bot, AuthorType = 0, Message = "The Zorblax fruit grows on Quenmar.", CreatedAt = start.AddMinutes(7) }).ToArray();

            Assert.Contains("Quenmar", await Answer(admin, bot, "Where does the Zorblax fruit grow?", messages: messages));
        }

        /// <summary>A hub client of the test server, not yet logged in.</summary>
        private HubConnection Hub(Action<HttpConnectionOptions> configure = null) =>
            new HubConnectionBuilder()
                .WithUrl(new Uri(_api.Server.BaseAddress, "chathub"), options =>
                {
                    options.Transports = HttpTransportType.LongPolling;
                    options.HttpMessageHandlerFactory = _ => _api.Server.CreateHandler();
                    // Applied last, so a test can add headers on top of the shared options.
                    configure?.Invoke(options);
                })
                .Build();

        [Fact]
        public async Task The_hub_refuses_a_token_the_API_did_not_sign_or_whose_session_is_closed()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var token = admin.DefaultRequestHeaders.Authorization!.Parameter;
            // The real token's claims with no signing key: an unsigned token.
            var unsigned = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new JwtSecurityTokenHandler().ReadJwtToken(token).Claims));
            var closed = await _api.SignedIn(ApiFactory.Admin);
            await Read(closed.GetAsync("/api/auth/logout"), "Success");
            await using var hub = Hub();
            await hub.StartAsync();

            await Assert.ThrowsAsync<HubException>(() => hub.InvokeAsync("Login", unsigned, "ChatBot"));
            await Assert.ThrowsAsync<HubException>(() => hub.InvokeAsync("Login", closed.DefaultRequestHeaders.Authorization!.Parameter, "ChatBot"));
            // After the two refusals, the real token still logs in on the same connection.
            await hub.InvokeAsync("Login", token, "ChatBot");
        }

        [Fact]
        public async Task A_hub_client_that_names_another_session_in_its_headers_gets_none_of_its_answer()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var bot = await BotWithFiles(admin, false, ("zorblax", Zorblax, [], true));
            var token = admin.DefaultRequestHeaders.Authorization!.Parameter;
            var messageId = Guid.NewGuid();
            var (hub, received, ended) = await LoggedInHub(token, messageId);
            await using var other = Hub(options =>
            {
                // Copies the session's JWT ID and user name into headers but never logs in; it
                // must hear nothing.
                options.Headers["JWT-ID"] = new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.First(c => c.Type == "JWT ID").Value;
                options.Headers["UserName"] = ApiFactory.Admin;
            });
            var overheard = new StringBuilder();
            other.On<string, Guid>("ReceiveMessage", (chunk, _) => overheard.Append(chunk));
            await other.StartAsync();

            await Read(admin.PostAsJsonAsync("/api/prompt/Answer", new { Prompt = "What drink is brewed from Zorblax juice?", ContactBotId = bot, MessageId = messageId, Messages = Array.Empty<object>() }), "Data");
            await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await hub.DisposeAsync();

            Assert.Contains("Humbrew", received.ToString());
            Assert.Equal("", overheard.ToString());
        }

        [Fact]
        public async Task Feedback_given_again_on_an_answer_replaces_the_earlier_one_even_after_it_was_removed()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var tenantId = (await Read(admin.GetAsync("/api/user/get"), "Data")).GetProperty("CurrentTenantId").GetGuid();
            // Random ids: feedback needs no existing bot or message.
            var (bot, answer) = (Guid.NewGuid(), Guid.NewGuid());
            Task<JsonElement> Give(bool positive, string comment) => Read(admin.PostAsJsonAsync("/api/ChatMsgFeedback/create", new
            {
                TenantId = tenantId, UserEmail = ApiFactory.Admin, ContactBotId = bot, BotName = "Lore", PositiveComment = positive, Comment = comment,
                Prompt = new { Id = Guid.NewGuid(), Message = "Where does the Zorblax fruit grow?", AuthorType = 2 },
                Message = new { Id = answer, Message = "On the floating islands of Quenmar.", AuthorType = 0 }
            }), "Data");
            async Task<(bool, string)[]> Listed() => (await Read(admin.GetAsync("/api/ChatMsgFeedback/get"), "Data")).EnumerateArray()
                .Where(x => x.GetProperty("ContactBotId").GetGuid() == bot)
                .Select(x => (x.GetProperty("PositiveComment").GetBoolean(), x.GetProperty("Comment").GetString())).ToArray();

            var first = await Give(true, "Helpful");
            // A second feedback on the same answer replaces the first.
            await Give(false, "Wrong islands");
            Assert.Equal(new[] { (false, "Wrong islands") }, await Listed());

            // Removes the record given first. Giving feedback again then leaves one entry, not a
            // restored earlier one beside it.
            await Read(admin.GetAsync($"/api/ChatMsgFeedback/delete?messageFeedbackId={first.GetProperty("Id")}"), "Success");
            await Give(true, "Right after all");
            Assert.Equal(new[] { (true, "Right after all") }, await Listed());
        }
    }
}
