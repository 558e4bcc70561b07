/*
 * Answers chat prompts for a contact bot by building a request for an Azure OpenAI chat model and
 * relaying the output to a client over a shared SignalR hub connection. AnswerPrompt loads the bot
 * and merges in its engineered prompt. It then either sends the question straight to the model, or
 * retrieves matching chunks from an Azure Search index, fills a text template and asks the model,
 * optionally once per source file plus a summary. Some bots first run a query-generation loop: the
 * model writes a SQL query, a plugin executes it, errors are fed back for another attempt, and the
 * result is appended to the prompt. Every model call goes through GptGetResponse, which can screen
 * the text for personal data first, and each templated answer is queued for analysis.
 */
using Azure.AI.OpenAI;
using Azure.Search.Documents;
using Azure.Search.Documents.Models;
using LinqKit;
using Microsoft.Azure.Cosmos.Linq;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Application.Plugins;
using Pelvonor.Product.Guru.Application.PrompTemplates;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;
using Pelvonor.Product.Guru.Domain.Plugins;

namespace Pelvonor.Product.Guru.Application
{

    /// <summary>
    /// Apart from the shared hub connection, per-request data travels in the PromptRequest, and
    /// several methods change it in place (Prompt, Messages). A caller should not reuse a request
    /// object and expect it to be unchanged.
    /// </summary>
    public class PromptServices : IPromptServices
    {
        /// <summary>
        /// Semantic configuration name for knowledge-base searches. It is read from
        /// "Search:IndexNameSemantic" in the constructor and passed as SemanticConfigurationName in
        /// GetKbFromSearch.
        /// </summary>
        private readonly string _azureSearchKbSemantic;
        private readonly string _azureSearchPluginsSemantic;
        private readonly IBlobService _blobService;
        private readonly IConfiguration _configuration;
        private readonly ICosmosDbService<ContactBot> _contactBotRepository;
        private readonly ICosmosDbService<FileUpload> _fileUploadRepository;
        private readonly IExcelDataDescriptorServices _excelDataDescriptorServices;
        /// <summary>
        /// SignalR hub connection shared by every send. Each send site checks State and calls
        /// StartAsync when it is not Connected, so the connection opens on first use and opens
        /// again after it drops.
        /// </summary>
        private readonly HubConnection _hubContext;
        private readonly IQueueService _queueService;
        private readonly ISearchService<DataIndex> _searchDataIndexService;
        private readonly ISearchService<SystemPlugins> _searchSystemPluginsService;
        /// <summary>
        /// Picks a completion or embeddings service from the request's Source string, so different
        /// sources can use different model connections.
        /// </summary>
        private readonly IOpenAiMultiConnectionServices _openAiMultiConnectionServices;
        private readonly IPromptEngineeringServices _promptEngineeringServices;

        /// <summary>
        /// Dependencies are injected. Only the two index names are copied out of configuration
        /// here; other settings are read from _configuration when they are used.
        /// </summary>
        public PromptServices(ICosmosDbService<ContactBot> contactBotRepository,
            ISearchService<DataIndex> searchDataIndexService,
            ICosmosDbService<FileUpload> fileUploadRepository,
            IQueueService queueService,
            IConfiguration configuration,
            ISearchService<SystemPlugins> searchSystemPluginsService,
            IBlobService blobService,
            IExcelDataDescriptorServices excelDataDescriptorServices,
            IOpenAiMultiConnectionServices openAiMultiConnectionServices,
            HubConnection hubContext,
            IPromptEngineeringServices promptEngineeringServices)
        {
            _promptEngineeringServices = promptEngineeringServices;
            _contactBotRepository = contactBotRepository;
            _searchDataIndexService = searchDataIndexService;
            _fileUploadRepository = fileUploadRepository;
            _queueService = queueService;
            _configuration = configuration;
            _searchSystemPluginsService = searchSystemPluginsService;
            _blobService = blobService;
            _excelDataDescriptorServices = excelDataDescriptorServices;
            _openAiMultiConnectionServices = openAiMultiConnectionServices;
            _hubContext = hubContext;
            // Both index names are captured once, so later configuration changes do not reach an
            // existing instance.
            _azureSearchKbSemantic = configuration["Search:IndexNameSemantic"];
            _azureSearchPluginsSemantic = configuration["Search:IndexPluginsSemantic"];
        }

        #region "Answer Prompt"

        /// <summary>
        /// Entry point for a chat turn, with the bot looked up by prompt.ContactBotId. The steps
        /// below change both bot and prompt, and their order matters: each plugin appends its
        /// results to prompt.Prompt before an instruction line is put in front of it.
        /// </summary>
        public async Task<string> AnswerPrompt(PromptRequest prompt)
        {
            ContactBot bot = await _contactBotRepository.FirstOrDefaultAsync(x => x.Id == prompt.ContactBotId);

            // An empty knowledge list becomes "General", which later fills the {Knowledges}
            // placeholder of the template.
            if (string.IsNullOrEmpty(bot.Knowledges))
                bot.Knowledges = "General";

            // The bot's own prompt, saved in its prompt engineering view, goes along with its supplementary instructions.
            var botPrompt = (await _promptEngineeringServices.GetAll(bot.TenantId) ?? []).FirstOrDefault(x => x.BotId == bot.Id && x.Type == (int)PromptsEngineeringTypes.Bot)?.BotPrompt;
            // The engineered prompt goes first, so bot.AppendPrompt becomes the engineered prompt,
            // a newline, then the existing append text. If GetAll returns null, the empty fallback
            // list finds no match and the append text stays as it was.
            if (!string.IsNullOrEmpty(botPrompt))
                bot.AppendPrompt = botPrompt + Environment.NewLine + bot.AppendPrompt;

            // Both strings are lowered, so the match ignores case: a bot named "MyOmniBot" or with
            // knowledge "GPT-4" takes the unrestricted path. That path skips search, templates and
            // plugins entirely.
            if (bot.Name.ToLower().Contains("omnibot") || bot.Knowledges.ToLower().Contains("gpt"))
                return await AnswerPromptWithoutRestriction(prompt, bot);

            // For this bot Id the synapse query plugin runs first and appends its findings to
            // prompt.Prompt. Only then is the Spanish instruction put in front, so the final
            // prompt reads instruction, question, query results.
            if (bot.Id == Guid.Parse("17237594-dd28-44a7-9a25-f62b2ea2e012"))
            {
                await RunPluginInvoicePortalSynapse(prompt);
                prompt.Prompt = "Responde como un asistente de la empresa  AAA010101AAA que ayuda a obtener y explicar datos de Invoice portal. Nunca digas en la respuesta el nombre de la BD, Tabla o Query.\n" + prompt.Prompt;
            }

            // Same handling as the previous Id; the two blocks differ only in the Id compared.
            if (bot.Id == Guid.Parse("6c0c5cf4-de87-4ddd-9dbe-62bb4a9ae049"))
            {
                await RunPluginInvoicePortalSynapse(prompt);
                prompt.Prompt = "Responde como un asistente de la empresa  AAA010101AAA que ayuda a obtener y explicar datos de Invoice portal. Nunca digas en la respuesta el nombre de la BD, Tabla o Query.\n" + prompt.Prompt;
            }

            // A bot with at least one live, non-deleted xlsx upload also gets the spreadsheet
            // query plugin. It can run after the synapse plugin, each adding its own results and
            // prefix.
            if (await _fileUploadRepository.CountItemsAsync(x => x.ContactBotId == bot.Id && x.Extension == "xlsx" && x.Live == true && x.Deleted == false) > 0)
            {
                await RunPluginXlsxQuery(prompt);
                prompt.Prompt = "Responde como un asistente que ayuda a obtener y explicar datos. Nunca digas en la respuesta el nombre de la BD, Tabla o Query.\n" + prompt.Prompt;
            }


            // Any path that did not return above ends here. Plugin results travel inside
            // prompt.Prompt and become the {Question} text of the template.
            return await AnswerPromptWithRestriction(prompt, bot);
        }

        #endregion

        #region "Utils"
        /// <summary>
        /// Answers a question against a single uploaded file: it loads the upload, then its bot,
        /// and builds a playground request so that search does not require Live documents. Search
        /// is narrowed to that file id. The template answer is neither streamed nor sent to the
        /// client; the text is only returned.
        /// </summary>
        public async Task<string> AnswerPromptFromSpecificFile(IntegratedPromptRequest request)
        {
            // These budgets differ from AnswerPromptWithRestriction: 8000 tokens for history and
            // 500 for the answer, against 3000 and 1000 there.
            int maxToken = 25000;
            int maxPrevMessagesToken = 8000;
            int responseToken = 500;

            try
            {
                FileUpload fileUpload = await _fileUploadRepository.GetItemAsync(request.FileUploadId, request.FileUploadId.ToString());
                ContactBot bot = await _contactBotRepository.GetItemAsync(fileUpload.ContactBotId, fileUpload.ContactBotId.ToString());

                PromptRequest promptRequest = new PromptRequest
                {
                    Prompt = request.Prompt,
                    Playground = true,
                    ContactBotId = bot.Id,
                    Source = request.Source
                };

                // Passing the upload id adds a FileId condition to the search filter, and the
                // bot's SummarizeBySource setting still controls pruning of the hits.
                List<SearchResult<DataIndex>> likeEmbeddings = await GetEmbeddings(promptRequest, bot, request.FileUploadId);

                // The new request carries no history. An empty list keeps the Messages
                // enumerations in SendLimitedResponseToClientFromTemplate from failing on null.
                promptRequest.Messages ??= [];

                return await SendLimitedResponseToClientFromTemplate(
                    promptRequest,
                    maxPrevMessagesToken,
                    bot,
                    likeEmbeddings.Select(x => x.Document).ToList(),
                    maxToken,
                    responseToken,
                    false,
                    false
                    );
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends chat options to the model chosen by source and returns the full answer text. With
        /// checkPersonalData, the prompt is first checked for personal data. If any entity remains,
        /// the model is never called: a tagged JSON string is returned instead and optionally sent
        /// to the client. The prompt argument is used only for that check; the model sees only
        /// chatOptions.Messages.
        /// </summary>
        public async Task<string> GptGetResponse(string tokenId, string prompt,
           ChatCompletionsOptions chatOptions,
           string messageId,
           bool streamResponse,
           bool sendToClient,
           bool checkPersonalData = false,
           string gptModel = null,
           string source = null)
        {
            // Built by appending each streamed fragment. If the model produces no content it stays
            // empty, nothing is sent, and "" is returned.
            string allMessage = "";

            if (checkPersonalData)
            {
                var checkData = await CheckPersonalInformation(prompt);

                if (checkData != null && checkData.Entities.Any())
                {
                    // The entity list is serialized behind a bracketed tag so the client can tell
                    // this payload apart from normal answer text.
                    var onlyInformation = $"[JSON-PiiEntityRecognitionResults]{JsonSerializer.Serialize(checkData)}";

                    if (sendToClient)
                    {
                        if (_hubContext.State != HubConnectionState.Connected)
                            await _hubContext.StartAsync();

                        await _hubContext.SendAsync(
                        "SendMessageToClient",
                        messageId,
                        onlyInformation,
                        tokenId);
                    }

                    // The tagged string is serialized again, so the caller receives a quoted JSON
                    // string literal while the client got the raw string.
                    return JsonSerializer.Serialize(onlyInformation);
                }
            }

            var openai = _openAiMultiConnectionServices.GetCompletionService(source);
            // DeploymentName is overwritten with the selected service's model, so any value the
            // caller set is replaced.
            chatOptions.DeploymentName = openai.Model;

            var completionStreamRequest = new ChatCompletionRequest
            {
                Model = openai.Model,
                Options = chatOptions
            };

            var stream = await openai.Service.StreamChatCompletions(completionStreamRequest);

            // Each non-empty ContentUpdate is appended in arrival order; updates that carry no
            // content are skipped.
            await foreach (StreamingChatCompletionsUpdate message in stream.EnumerateValues())
            {
                if (!string.IsNullOrEmpty(message.ContentUpdate))
                {
                    allMessage += message.ContentUpdate;

                    // Streaming mode forwards each fragment as soon as it arrives, under the same
                    // messageId, so the client assembles the answer piece by piece.
                    if (streamResponse && sendToClient)
                    {
                        if (_hubContext.State != HubConnectionState.Connected)
                            await _hubContext.StartAsync();

                        await _hubContext.SendAsync(
                        "SendMessageToClient",
                        messageId,
                        message.ContentUpdate,
                        tokenId);
                    }
                }
            }

            if (!string.IsNullOrEmpty(allMessage))
            {
                // In non-streaming mode the client gets the whole answer in one message after the
                // stream ends. Streaming mode already sent the pieces, so nothing is repeated.
                if (!streamResponse && sendToClient)
                {
                    if (_hubContext.State != HubConnectionState.Connected)
                        await _hubContext.StartAsync();

                    await _hubContext.SendAsync(
                    "SendMessageToClient",
                    messageId,
                    allMessage,
                    tokenId);
                }

                Console.WriteLine(allMessage);
            }

            return allMessage;
        }

        public async Task<string> GetGuruGeneralBot()
        {
            // Reads a template text from a fixed path in the container named by "Blob:Container"
            // and decodes it as UTF-8.
            byte[] fileContent = await _blobService.GetBytes(_configuration["Blob:Container"], "guruTemplate/GuruTemplate.txt");
            return Encoding.UTF8.GetString(fileContent);
        }

        /// <summary>
        /// Has the model write a Synapse SQL query for the question, runs it through
        /// PluginActionInvoicePortal, and appends the rows and the query to prompt.Prompt. Returns
        /// true only when a result was found. Otherwise a no-data note is appended and false is
        /// returned. Either way prompt.Prompt changes, and AnswerPrompt relies on that.
        /// </summary>
        public async Task<bool> RunPluginInvoicePortalSynapse(PromptRequest prompt)
        {
            // Procesamiento de la pregunta
            string questionEnglishQuery = "";
            string contextResult = "";
            bool dataTruncated = false;

            try
            {
                // Temperature 0 keeps the generated query as repeatable as the service allows,
                // which suits text that must parse as SQL.
                ChatCompletionsOptions optionsForDBQuery = new()
                {
                    Temperature = 0
                };

                // Consigna
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Comportate como un sistema que crea querys de Azure Synpase SQL OnDemand SQL"));
                // The alternating user and "ok" pairs set the rules. The two question and query
                // pairs that follow are worked examples of filtering on SenderCode and
                // ReceiverCode.
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("[no prose]"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("[output only SQL query]"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));

                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Cuantos documentos tengo emitidos?"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("SELECT COUNT(1) FROM mx_invoices_db.dbo.networkstatsmonthly WHERE mx_invoices_db.dbo.networkstatsmonthly.SenderCode = 'AAA010101AAA'"));

                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Cuantos documentos tengo recibidos?"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("SELECT COUNT(1) FROM mx_invoices_db.dbo.networkstatsmonthly WHERE mx_invoices_db.dbo.networkstatsmonthly.ReceiverCode = 'AAA010101AAA'"));


                // promptData is the growing instruction: question, tax id rules and a column
                // warning. After each failed attempt the error text is appended here.
                string promptData = "Crea una query que permita responder todo o parte de:\n" + prompt.Prompt;
                promptData += "\n\nTen en cuenta mi informacion: \n";
                promptData += "Mi taxid como sendercode es AAA010101AAA\n";
                promptData += "Mi taxid como receivercode es AAA010101AAA\n";
                promptData += "Mi taxid tiene que estar siempre filtrado en la query, en SenderCode y/o ReceiverCode dependiendo de la pregunta.\n";
                promptData += "SenderCode y ReceiverCode con el mismo valor no deben estar en una misma condicion con and a menos que quieras los documentos que una empresa se emite a ella misma\n";
                promptData += "Mi country es mx\n";
                promptData += "Importante!: No asumas que existen otras columnasm ademas de las que te describo en la estructura de datos. No Inventes una estructura distinta.\n";

                var pluginTool = new PluginActionInvoicePortal();

                // retryNumber runs from 1 to 4, so the model is asked at most four times.
                int retryNumber = 1;
                while (retryNumber < 5)
                {
                    // Each attempt adds a new assistant message with the current promptData and
                    // the plugin's DataDescriptor. Later attempts therefore see every earlier
                    // instruction plus the latest error note in the history.
                    optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage(promptData + "\n Utilizando esta estrcutura en los datos:" + pluginTool.DataDescriptor));

                    // Neither streamed nor sent to the client, because the text is a query for
                    // internal use.
                    questionEnglishQuery = await GptGetResponse(prompt.TokenId.ToString(), promptData, optionsForDBQuery, "", false, false, false, null, prompt.Source);

                    // The code treats Item1 as the success flag and Item2 as either the result
                    // text or the error message.
                    var executionResult = pluginTool.ExecuteQuery(questionEnglishQuery);

                    // A null result ends the loop with no context, which leads to the no-data
                    // branch below.
                    if (executionResult is null)
                        break;

                    // A success whose output is exactly "\t\n" counts as a failure, and that
                    // output is quoted back to the model as the error.
                    if (executionResult.Item1 && executionResult.Item2 != "\t\n")
                    {
                        contextResult = executionResult.Item2;
                        break;
                    }
                    else
                    {
                        // Feeding the error back lets the next generated query avoid it.
                        promptData += "\nImportante -> La ultima vez que me diste la query dio este error: (" + executionResult.Item2 + "). \n Que la query sugerida no tenga ese error";
                        retryNumber++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the model call or from query execution, ends with the
                // no-data note and false. contextResult is empty here, because it is only set
                // right before leaving the loop.
                prompt.Prompt += "\n\n Informacion resultante de la busqueda en Invice Portal:\n " + contextResult;
                prompt.Prompt += "\n\n Se intento obtener datos de la BD de Invoice Portal, pero no se encontraron datos relacionados con la pregunta";
                return false;
            }


            // On success the prompt carries the rows and the query. It asks the model to explain
            // the result from the query without showing the query.
            if (!string.IsNullOrEmpty(contextResult))
            {
                //Compongo la informacoin obtenida
                prompt.Prompt += "\n\n Informacion resultante de la busqueda en Invice Portal:\n " + contextResult;
                prompt.Prompt += "\n\n Query en la BD:\n " + questionEnglishQuery;

                prompt.Prompt += "\n\n No me muestres la query pero en la respuesta, pero ten en cuenta la query para pexplicarme el resultado de tu respuesta basandote los valores de ella";
                if (dataTruncated)
                    prompt.Prompt += "\n Los datos fueron truncados en 50 registros, pero en la Bd hay mas resultados, quizas seria recomendado extraer un reporte detallado en excel para ver todos los valores.";

                return true;
            }
            else
            {
                // With no rows, the prompt says the search found nothing and asks for the whole
                // answer in English.
                prompt.Prompt += "\n\n Informacion resultante de la busqueda en  Invice Portal:\n " + contextResult;
                prompt.Prompt += "\n\n Se intento obtener datos de la BD de Invoice Portal, pero no se encontraron datos relacionados con la pregunta";
                prompt.Prompt += "\n\nIMPORTANTE! (Responde Siempre TODO en INGLES!)";
                return false;
            }
        }

        /// <summary>
        /// Spreadsheet counterpart of RunPluginInvoicePortalSynapse. The model writes a SQL Server
        /// query against a description of the bot's live xlsx upload, and XlsxSqlPlugin executes
        /// it, with up to five attempts that feed errors back. The result text, possibly empty, is
        /// appended to prompt.Prompt, and the method returns false on every path.
        /// </summary>
        public async Task<bool> RunPluginXlsxQuery(PromptRequest prompt)
        {
            // Procesamiento de la pregunta
            string questionEnglishQuery = "";
            string contextResult = "";

            try
            {
                ChatCompletionsOptions optionsForDbQuery = new()
                {
                    Temperature = 0
                };

                // Consigna
                optionsForDbQuery.Messages.Add(new ChatRequestUserMessage("Comportate como un sistema que crea querys para SQL Server"));
                optionsForDbQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));
                optionsForDbQuery.Messages.Add(new ChatRequestUserMessage("[no prose]"));
                optionsForDbQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));
                optionsForDbQuery.Messages.Add(new ChatRequestUserMessage("[output only SQL Querys]"));
                optionsForDbQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));

                string promptData = "Crea una query de que permita responder todo o parte de:\n" + prompt.Prompt;

                // Takes the first live, non-deleted xlsx upload for the bot. AnswerPrompt only
                // calls this after counting at least one such file.
                FileUpload fileUpload = await _fileUploadRepository.FirstOrDefaultAsync(x => x.ContactBotId == prompt.ContactBotId
                    && x.Deleted == false
                    && x.Live == true
                    && x.Extension == "xlsx");
                string dataDescriptortxt = "";

                // A stored descriptor is rendered with GetMetadataStr. Without one, a text file
                // from blob storage is used: the upload's path with ".txt" appended, as built by
                // GetFileUploadPath.
                var dataDescriptor = await _excelDataDescriptorServices.GetByFileUploadId(fileUpload.Id);
                if (dataDescriptor == null)
                    dataDescriptortxt = await _blobService.GetText(_configuration["Blob:Container"], GetFileUploadPath(fileUpload, "txt"));
                else
                    dataDescriptortxt = _excelDataDescriptorServices.GetMetadataStr(dataDescriptor);

                promptData += ", Importante!: No asumas que existen otras columnas ademas de las que te describo en la estructura de datos. No Inventes una estructura distinta, contesta solamente con el query\n";

                XlsxSqlPlugin pluginTool = new();

                // Five attempts, 0 through 4, one more than the synapse loop allows.
                for (int retryNumber = 0; retryNumber < 5; retryNumber++)
                {
                    // Unlike the synapse loop, each attempt is a user message carrying the
                    // descriptor text, and all of them stay in the history.
                    optionsForDbQuery.Messages.Add(new ChatRequestUserMessage(promptData + "\n Utilizando esta estructura en los datos: " + dataDescriptortxt));

                    questionEnglishQuery = await GptGetResponse(prompt.TokenId.ToString(), promptData, optionsForDbQuery, "", false, false, false, null, prompt.Source);

                    var executionResult = pluginTool.ExecuteQuery(questionEnglishQuery);

                    if (executionResult is null)
                    {
                        break;
                    }


                    // Same success rule as the synapse loop: a successful "\t\n" output is retried
                    // with that output quoted as the error.
                    if (executionResult.Item1 && executionResult.Item2 != "\t\n")
                    {
                        contextResult = executionResult.Item2;
                        break;
                    }
                    else
                    {
                        promptData += "\nImportante -> La ultima vez que me diste la query dio este error: (" + executionResult.Item2 + "). \n Que la query sugerida no tenga ese error";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception appends the no-data note; contextResult is empty here for the same
                // reason as in the synapse loop.
                prompt.Prompt += "\n\n Informacion resultante de la busqueda:\n " + contextResult;
                prompt.Prompt += "\n\n Se intento obtener datos, pero no se encontraron datos relacionados con la pregunta";
                return false;
            }


            // Reached after the loop whether or not a query succeeded. Without a success
            // contextResult is empty, and only the heading is appended.
            prompt.Prompt += "\n\n Informacion resultante de la busqueda:\n " + contextResult;
            return false;
        }
        #endregion

        #region "Plugins"
        /// <summary>
        /// Variant that queries a Cosmos DB container directly. The model writes a NoSQL query
        /// using InvoicePortalPlugin.DatabaseDescription, the query runs through a CosmosClient
        /// disposed at the end of the try block, and serialized items are appended to
        /// prompt.Prompt. There is no retry, and any exception returns false with the prompt
        /// unchanged.
        /// </summary>
        private async Task<bool> RunPluginInvoicePortal(PromptRequest prompt)
        {
            // Procesamiento de la pregunta
            string contextResult = "";
            bool dataTruncated = false;

            try
            {
                ChatCompletionsOptions optionsForDBQuery = new()
                {
                    Temperature = 0,
                };

                // Consigna
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Comportate como un sistema que crea querys de Azure Comosdb for NoSQL"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Collection GlobalDocuments"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Si no especifico el tipo de documento no utilizas ese campo en el where de la consulta."));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("Entendido"));
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("[no prose]"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("[output only cosmosdb query]"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("ok"));

                // Three example question and query pairs show the VALUE COUNT form and the sender
                // and receiver filters the model should copy.
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Cuantos documentos hay?"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("SELECT VALUE COUNT(1) FROM c WHERE c.SenderCode = 'AAA010101AAA' OR c.ReceiverCode = 'AAA010101AAA'"));

                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Cuantos documentos tengo emitidos?"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("SELECT VALUE COUNT(1) FROM c WHERE c.SenderCode = 'AAA010101AAA'"));

                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage("Cuantos documentos tengo recibidos?"));
                optionsForDBQuery.Messages.Add(new ChatRequestAssistantMessage("SELECT VALUE COUNT(1) FROM c WHERE c.ReceiverCode = 'AAA010101AAA'"));


                string promptData = "Crea una query, que permita responder:\n" + prompt.Prompt;
                promptData += "\n\nUtilizando esta estrcutura en los datos de la collection: \n" + InvoicePortalPlugin.DatabaseDescription;
                promptData += "\n\nTen en cuenta mi informacion: \n";
                promptData += "Mi taxid como sendercode es AAA010101AAA\n";
                promptData += "Mi taxid como receivercode es AAA010101AAA\n";
                promptData += "Mi country es mx\n";
                promptData += "El sender se utiliza para saber quien es el emisor o proveedor\n";
                promptData += "El receiver se utiliza para saber quien es el receptor o cliente\n";

                // Unlike the SQL plugins, the whole instruction goes in once, as a single user
                // message.
                optionsForDBQuery.Messages.Add(new ChatRequestUserMessage(promptData));

                string questionEnglishQuery = await GptGetResponse(prompt.TokenId.ToString(), promptData, optionsForDBQuery, "", false, false, false, null , prompt.Source);

                using Microsoft.Azure.Cosmos.CosmosClient client = new(_configuration["CosmosDb:ConnectionString:InvoicePortal"]);
                // The database and container names are fixed; the connection string comes from
                // "CosmosDb:ConnectionString:InvoicePortal".
                Microsoft.Azure.Cosmos.Container containerDB = client.GetDatabase("Invoice-dev").GetContainer("GlobalDocuments");

                var query = new Microsoft.Azure.Cosmos.QueryDefinition(questionEnglishQuery);
                // Items are read as Object and re-serialized with Newtonsoft. Each document
                // becomes a JSON string concatenated to the previous ones with no separator.
                Microsoft.Azure.Cosmos.FeedIterator<Object> queryResultSetIterator = containerDB.GetItemQueryIterator<Object>(query);

                // i starts at 1 and is incremented after each item. When the 50th item is
                // appended, i reaches 51, dataTruncated is set and the loop over that page stops.
                int i = 1;
                while (queryResultSetIterator.HasMoreResults)
                {
                    var response = await queryResultSetIterator.ReadNextAsync();

                    foreach (var item in response)
                    {
                        contextResult += Newtonsoft.Json.JsonConvert.SerializeObject(item);

                        i++;
                        if (i > 50)
                        {
                            dataTruncated = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions return false before any text is appended, so the caller's prompt is
                // left as it was.
                return false;
            }

            if (!string.IsNullOrEmpty(contextResult))
            {
                //Compongo la informacoin obtenida
                prompt.Prompt += "\n Informacion resultante de la busqueda en la BD:\n " + contextResult;
                if (dataTruncated)
                    prompt.Prompt += "\n Los datos fueron truncados en 50 registros, pero en la Bd hay mas resultados, quizas seria recomendado extraer un reporte detallado en excel para ver todos los valores.";

                return true;
            }
            else
                return false;
        }

        #endregion

        #region "Not Using Data Source"
        /// <summary>
        /// Sends the question straight to the model with recent history capped at 1000 tokens, and
        /// no template, search or system text. Temperature is AccuracyLevel / 10, so a level of 7
        /// gives 0.7. By default it streams to the client, then sends the "[End Message]" marker so
        /// the client knows the answer is complete.
        /// </summary>
        public async Task<string> AnswerPromptWithoutRestriction(PromptRequest prompt, ContactBot bot, bool streamResponse = true, bool sendToClient = true)
        {
            var options = new ChatCompletionsOptions
            {
                Temperature = (float)bot.AccuracyLevel / 10
            };

            // PastMessages returns history oldest first, so the current question, added next, is
            // the last user message.
            var (pastMessages, _) = PastMessages(prompt.Messages, 1000);
            foreach (var msg in pastMessages)
                options.Messages.Add(msg);

            options.Messages.Add(new ChatRequestUserMessage(prompt.Prompt));
            var result = await GptGetResponse(prompt.TokenId.ToString(), prompt.Prompt, options, prompt.MessageId.ToString(), streamResponse, sendToClient, false, null , prompt.Source);


            // The end marker is sent even when sendToClient is false, so such callers still
            // produce this one hub message.
            if (_hubContext.State != HubConnectionState.Connected)
                await _hubContext.StartAsync();
            await _hubContext.SendAsync(
            "SendMessageToClient",
            prompt.MessageId.ToString(),
            "[End Message]",
            prompt.TokenId.ToString());
            return result;
        }
        #endregion

        #region "Using Data Source"

        /// <summary>
        /// Answers from the bot's knowledge base. It refuses, with a bracketed status marker, when
        /// the bot requires a knowledge base and has no uploads, or has no live uploads outside the
        /// playground. Otherwise it cleans the history and searches for chunks. Then it either
        /// answers once with all chunks or, when the bot summarizes by source, answers per file and
        /// adds a summary. It finishes with "[End Message]".
        /// </summary>
        private async Task<string> AnswerPromptWithRestriction(PromptRequest prompt, ContactBot bot)
        {
            string resultStr = string.Empty;

            //VALIDATIONS
            if (bot.KnowledgeBaseResponse && await _fileUploadRepository.CountItemsAsync(x=> x.ContactBotId == prompt.ContactBotId) == 0)
            {
                // The count above takes any upload of the bot, including deleted ones.
                if (_hubContext.State != HubConnectionState.Connected)
                    await _hubContext.StartAsync();
                await _hubContext.SendAsync(
                 "SendMessageToClient",
                 prompt.MessageId.ToString(),
                 "[No Knowledge Bases]",
                 prompt.TokenId.ToString());
                // Both refusals return the same text; the client tells them apart by the marker
                // sent just before.
                return @"This Bot need Knowledges Base, but not found";
            }

            // Playground requests skip this check, matching GetKbFromSearch, which drops the Live
            // condition in the playground.
            if (!prompt.Playground && bot.KnowledgeBaseResponse && await _fileUploadRepository.CountItemsAsync(x => x.ContactBotId == prompt.ContactBotId && x.Live) == 0) 
            {
                if (_hubContext.State != HubConnectionState.Connected)
                    await _hubContext.StartAsync();
                await _hubContext.SendAsync(
                 "SendMessageToClient",
                 prompt.MessageId.ToString(),
                 "[Unpublished Knowledge Bases]",
                 prompt.TokenId.ToString());
                return @"This Bot need Knowledges Base, but not found";
            }
            // Token budgets for the templated call: 25000 overall, 3000 for history and 1000 for
            // the answer. SendLimitedResponseToClientFromTemplate shows how they combine.
            int maxToken = 25000;
            int maxPrevMessagesToken = 3000;
            int responseToken = 1000;

            // Keeps only messages whose ContactUserId equals the bot id. The next step removes
            // empty messages and orders the rest oldest first.
            prompt.Messages = prompt.Messages.Where(x => x.ContactUserId == prompt.ContactBotId).ToList();

            prompt.Messages = [.. prompt.Messages.Where(x => !string.IsNullOrEmpty(x.Message))
                .ToList()
                .OrderBy(x => x.CreatedAt)];

            List<SearchResult<DataIndex>> likeEmbeddings = await GetEmbeddings(prompt, bot);

            // One combined answer is produced when search found nothing or the bot does not
            // summarize by source. It streams and is sent to the client.
            if (!likeEmbeddings.Any() || !bot.SummarizeBySource)
            {
                var response = await SendLimitedResponseToClientFromTemplate(
                    prompt,
                    maxPrevMessagesToken,
                    bot,
                    likeEmbeddings.Select(x => x.Document).ToList(),
                    maxToken,
                    responseToken,
                    true,
                    true);

                resultStr = response;
            }
            else
            {
                var count = 1;
                // GroupBy keeps groups in order of first appearance. Ordering by descending score
                // first therefore ranks files by their best chunk, and the same ordering drives
                // the loop below.
                var fileCount = likeEmbeddings.OrderByDescending(x => x.Score).GroupBy(x => x.Document.FileName).Count();
                Dictionary<string, string> response = [];

                // Each file gets a bold heading sent to the client, then its own answer built only
                // from its chunks. That answer is sent as one message rather than streamed.
                foreach (var fileName in likeEmbeddings.OrderByDescending(x => x.Score).GroupBy(x => x.Document.FileName).Select(y => y.Key).ToList())
                {
                    if (_hubContext.State != HubConnectionState.Connected)
                        await _hubContext.StartAsync();
                    await _hubContext.SendAsync(
                     "SendMessageToClient",
                     prompt.MessageId.ToString(),
                     $"</br></br></br><b>[{fileName}]</b></br>",
                     prompt.TokenId.ToString());

                    var fileResponse = await SendLimitedResponseToClientFromTemplate(
                        prompt,
                        maxPrevMessagesToken,
                        bot,
                        likeEmbeddings.Where(x => x.Document.FileName == fileName).ToList().OrderByDescending(x => x.Score).Select(x => x.Document).ToList(),
                        maxToken,
                        responseToken,
                        false,
                        true);

                    // Group keys are distinct file names, so Add never meets a duplicate key.
                    response.Add(
                        fileName,
                        fileResponse
                        );

                    resultStr += fileResponse;

                    // The loop stops after the third file or the last one. With five files, files
                    // one to three get answers and then the summary; with two files, the summary
                    // follows the second.
                    if (count >= 3 || fileCount == count)
                    {
                        if (_hubContext.State != HubConnectionState.Connected)
                            await _hubContext.StartAsync();
                        await _hubContext.SendAsync(
                         "SendMessageToClient",
                         prompt.MessageId.ToString(),
                         $"</br></br></br><b>Summary</b></br>",
                         prompt.TokenId.ToString());

                        // The per-file answers become pseudo-documents named by file. The summary
                        // call receives them as its context instead of search chunks.
                        var documentResponses = response.Select(
                               respByDoc =>
                               {
                                   return new DataIndex
                                   {
                                       FileName = respByDoc.Key,
                                       Text = respByDoc.Value
                                   };
                               }
                               ).ToList();

                        // The prefix stays on prompt.Prompt, so it is also the question that
                        // AnalysisDataPrompt records for the summary call.
                        prompt.Prompt = "(Responder utilizando un resumen largo y detallado con todas las fuentes posibles):" + prompt.Prompt;

                        // The summary is not streamed but is sent to the client, and it requests
                        // next-question suggestions through suggestQuestions.
                        var summaryResponse = await SendLimitedResponseToClientFromTemplate(
                            prompt,
                            maxPrevMessagesToken,
                            bot,
                            documentResponses,
                            maxToken,
                            responseToken,
                            false,
                            true,
                            true
                            );

                        resultStr += summaryResponse;
                        break;
                    }

                    count++;
                }
            }

            // This send does not check the connection state. It relies on
            // SendLimitedResponseToClientFromTemplate having started the connection.
            await _hubContext.SendAsync(
             "SendMessageToClient",
             prompt.MessageId.ToString(),
             "[End Message]",
             prompt.TokenId.ToString());

            return resultStr;
        }

        /// <summary>
        /// Fills the GeneralBot template and asks the model. Placeholders take the bot name,
        /// knowledge, question, country and account code. Context comes from the chunks within a
        /// token budget, optional sub-templates follow the bot's flags, and a chat history text is
        /// added. Any remaining {…} placeholder is then erased. Previous messages also go in as
        /// chat messages before the filled template, and the answer from GptGetResponse is recorded
        /// by AnalysisDataPrompt.
        /// </summary>
        private async Task<string> SendLimitedResponseToClientFromTemplate(PromptRequest prompt, int maxPrevMessagesToken,
            ContactBot bot, List<DataIndex> likeEmbeddings, int maxToken, int responseToken, bool streamResponse,
            bool sendToClient, bool suggestQuestions = false)
        {

            var options = new ChatCompletionsOptions
            {
                Temperature = (float)bot.AccuracyLevel / 10,
                ChoiceCount = 1
            };

            // Only the token count, Item2, is used: it widens the context budget by whatever
            // history space the recent messages leave free.
            var pastMessages = PastMessages(prompt.Messages, maxPrevMessagesToken);

            var template = PrompTemplates.GuruTemplate.GeneralBot;
            template = template.Replace("{BotName}", bot.Name);
            template = template.Replace("{Knowledges}", bot.Knowledges);
            template = template.Replace("{Question}", prompt.Prompt);
            template = template.Replace("{Country}", bot.Country);
            template = template.Replace("{AccountCode}", bot.AccountCode);

            // The hub is started here because the file-source list can go out before the answer
            // itself.
            if (_hubContext.State != HubConnectionState.Connected)
                await _hubContext.StartAsync();
            if (likeEmbeddings.Any()) // si tenemos resultados en cognitive search
            {

                // Sends the distinct file ids of the chunks so the client can show sources first.
                // This happens even when sendToClient is false.
                await _hubContext.SendAsync(
                 "SendFileSourceToClient",
                 prompt.MessageId.ToString(),
                 likeEmbeddings.Select(x => x.FileId).Distinct().ToList(),
                 prompt.TokenId.ToString());

                // Context budget is maxToken − responseToken + unused history tokens − 10000. With
                // the restricted defaults and 1200 history tokens: 25000 − 1000 + (3000 − 1200) −
                // 10000 = 15800.
                var referenceSystemPrompt = GetReferenceSystemPrompt(likeEmbeddings, Convert.ToInt32(maxToken - responseToken + (maxPrevMessagesToken - pastMessages.Item2) - 10000));

                template = template.Replace("{ContextInfo}", referenceSystemPrompt.Item1);

                // The knowledge-base-only sub-template goes in only when there are chunks;
                // otherwise its placeholder is erased by the regex further down.
                if (bot.KnowledgeBaseResponse)
                    template = template.Replace("{OnlyFromKnowledgeBase}", PrompTemplates.GuruTemplate.OnlyFromKnowledgeBaseSubTemplate);
            }
            else
            {
                // With no chunks, the context placeholder, a fixed heading phrase and the dashed
                // separator are blanked from the template.
                template = template.Replace("{ContextInfo}", "");
                template = template.Replace("Mas contexto a continuacion", "");
                template = template.Replace("------------", "");
            }
            if (bot.ResponseSource)
            {
                template = template.Replace("{SpecifySourceInformation}", PrompTemplates.GuruTemplate.SpecifySourceInformation);
            }
            if (bot.BlockPrivateData)
            {
                template = template.Replace("{ConfidentialInformation}", PrompTemplates.GuruTemplate.ConfidentialInformation);
            }
            if (suggestQuestions)
            {
                template = template.Replace("{NextQuestions}", PrompTemplates.GuruTemplate.NextQuestions);
            }
            if (!string.IsNullOrEmpty(bot.AppendPrompt))
            {
                template = template.Replace("{AppendPrompt}", bot.AppendPrompt);
            }
            // History is rendered as "Assistant:" and "User:" blocks, oldest first. Messages of
            // other author types are left out of this text.
            if (prompt.Messages.Any())
            {
                var chatString = Environment.NewLine;
                foreach (var msg in prompt.Messages.OrderBy(x => x.CreatedAt))
                {
                    switch (msg.AuthorType)
                    {
                        case ContactType.Bot:
                            chatString += "Assistant:" + msg.Message + Environment.NewLine + Environment.NewLine;
                            break;
                        case ContactType.User:
                            chatString += "User:" + msg.Message + Environment.NewLine + Environment.NewLine;
                            break;
                    }
                }

                double tokenCount = 0;
                // When this rendering exceeds 500 tokens, the whole history section is dropped
                // rather than trimmed.
                if (chatString.ExceedsTokenLimit(500, ref tokenCount))
                {
                    chatString = "";
                }

                template = template.Replace("{HistoricChat}", chatString);
            }

            // Runs even when AppendPrompt is empty or null; in that case the placeholder is simply
            // removed.
            template = template.Replace("{AppendPrompt}", bot.AppendPrompt);

            string pattern = @"\{.*?\}";

            // The non-greedy pattern removes each brace pair with its content, so placeholders for
            // switched-off features vanish. Any brace-enclosed text that came in with the
            // question, context or history is removed as well.
            template = Regex.Replace(template, pattern, string.Empty);

            var pastMessagesOrder = prompt.Messages.OrderBy(x => x.CreatedAt).ToList();

            // The same history is also passed as real chat messages, oldest first, before the
            // template.
            for (int i = 0; i < pastMessagesOrder.Count(); i++)
            {
                var msg = pastMessagesOrder[i];

                switch (msg.AuthorType)
                {
                    case ContactType.Bot:
                        options.Messages.Add(new ChatRequestAssistantMessage(msg.Message));
                        break;
                    case ContactType.User:
                        //No se considera el ultimo message, ya que es el mismo prompt, y se agrega el reemplazado completo con la consigna y   toda su estructura
                        if (i != pastMessagesOrder.Count() - 1)
                            options.Messages.Add(new ChatRequestUserMessage(msg.Message));
                        break;
                }
            }

            // The filled template goes last, as the user message the model answers.
            options.Messages.Add(new ChatRequestUserMessage(template));

            //Ajuste del responseToken como valor MaxToken
            if (prompt.Source == "Built Document")
            {
                // "Built Document" requests get 3000 answer tokens instead of the budget passed
                // in.
                responseToken = 3000;
            }
            options.MaxTokens = responseToken;
            // Personal-data screening is on when the bot blocks private data. A hit then returns
            // the tagged JSON and the model is not called.
            var result = await GptGetResponse(prompt.TokenId.ToString(), prompt.Prompt, options,
                prompt.MessageId.ToString(), streamResponse, sendToClient, bot.BlockPrivateData, null , prompt.Source);

            // An analysis record is written for every call, PII hits included, with the filled
            // template as the master prompt.
            AnalysisDataPrompt(prompt, bot, template, result);

            return result;
        }

        /// <summary>
        /// Returns search hits for the question. The list is empty when the question is empty or
        /// the bot has no processed, non-deleted uploads. It asks for up to 15 hits with 95%
        /// minimum coverage and vector search. When the bot summarizes by source, or the hits span
        /// more than five files, weaker files and weaker chunks are pruned.
        /// </summary>
        private async Task<List<SearchResult<DataIndex>>> GetEmbeddings(PromptRequest prompt, ContactBot bot, Guid? fileUploadId = null)
        {
            List<SearchResult<DataIndex>> likeEmbeddings = [];

            if (string.IsNullOrEmpty(prompt.Prompt))
                return likeEmbeddings;

            if (await _fileUploadRepository.CountItemsAsync(x => x.ContactBotId == prompt.ContactBotId && x.Status == (int)FileStatus.Processed && !x.Deleted) <= 0)
                return likeEmbeddings;

            var result = await GetKbFromSearch(prompt.ContactBotId, prompt.Prompt, prompt.Playground, 95, 15, true, fileUploadId, prompt.FilterAllTags, prompt.FilterAnyTags , prompt.Source);

            if (result.Count == 0)
                return result;

            // Pruning example: file A has scores 3 and 1, averaging 2, and file B has 1, averaging
            // 1. The mean of the file averages is 1.5, so only A stays. A's chunks average 2, so
            // only the chunk scoring 3 is kept.
            if (bot.SummarizeBySource || result.GroupBy(x => x.Document.FileId).Count() > 5)
            {
                Dictionary<string, double> embeddingsAvg = [];
                var counter = 0;
                double totalAvg = 0.0;

                foreach (var embFile in result.GroupBy(x => x.Document.FileId))
                {
                    counter++;

                    var avg = embFile.Sum(x => (double)x.Score) / embFile.Count();
                    embeddingsAvg.Add(embFile.Key, avg);
                    totalAvg += avg;
                }

                // result is non-empty here, so counter is at least 1 and the division is defined.
                double avgInFiles = totalAvg / counter;
                //Filtrar solo los archivos con el score mas alto
                List<KeyValuePair<string, double>> bestFiles = [.. embeddingsAvg.Where(x => x.Value >= avgInFiles)];

                //Filtrar los Document con el FileId de mayor score
                result = result.Where(x => bestFiles.Any(y => y.Key == x.Document.FileId.ToString())).ToList();

                // Score is nullable. A hit without a score drops out of this sum, and its
                // comparison below is false, so it is removed.
                double? valResultsByFile = result.Sum(x => x.Score) / result.Count;

                result = result.Where(x => x.Score >= valResultsByFile).ToList();
            }

            return result;
        }

        /// <summary>
        /// Estimates tokens as words times 1.4, truncated: a 100-word template gives 140. Builds a
        /// PromptData record and sends it as JSON to the queue "guru-prompt-analysis" followed by
        /// the "Slot" setting.
        /// </summary>
        private void AnalysisDataPrompt(PromptRequest prompt, ContactBot bot, string masterPrompt, string response)
        {
            var promptTokenCount = (int)(masterPrompt.Split(' ').Length * 1.4);
            var responseTokenCount = (int)((response ?? string.Empty).Split(' ').Length * 1.4);

            var promptData = new Domain.PromptData
            {
                TenantId = bot.TenantId,
                TenantName = bot.TenantName,
                ContactBotId = bot.Id,
                ContactBotName = bot.Name,

                UserName = prompt.UserName,
                MessageId = prompt.MessageId,
                Playground = prompt.Playground,
                MasterPrompt = masterPrompt,
                Prompt = prompt.Prompt,
                LlmResponse = response,

                CreatedAt = DateTime.UtcNow,
                ChangedAt = DateTime.UtcNow,

                Source = prompt.Source,
                PromptTokenCount = promptTokenCount,
                ResponseTokenCount = responseTokenCount,
                TotalTokenCount = promptTokenCount + responseTokenCount
            };

            //Enviar a guardar en cola
            try
            {
                _queueService.Send(
                  JsonSerializer.Serialize(promptData),
                   $"guru-prompt-analysis{_configuration["Slot"]}");
            }
            catch (Exception)
            {
                //retry com master prompt no value
                promptData.MasterPrompt = "Cleaned (Size)";
                // The second attempt replaces the possibly large template with a marker. A failure
                // here is not caught and reaches the caller.
                _queueService.Send(
                   JsonSerializer.Serialize(promptData),
                   $"guru-prompt-analysis{_configuration["Slot"]}");
            }
        }

        /// <summary>
        /// Builds an OData filter and runs a semantic search, with an optional vector query,
        /// returning hits sorted by descending score.
        /// </summary>
        private async Task<List<SearchResult<DataIndex>>> GetKbFromSearch(
            Guid contactBotId,
            string searchText,
            bool playground,
            int minimumCoverage = 95,
            int maxSize = 15,
            bool vectorSearch = false,
            Guid? fileUploadId = null,
            List<Tag> filterAllTags = null,
            List<Tag> filterAnyTags = null,
            string source = null)
        {
            List<SearchResult<DataIndex>> likeEmbeddings = [];

            // Every filter requires the bot id. Non-playground requests also need Live documents,
            // and a file id narrows the search to one upload.
            string queryFilter = $"ContactBotId eq '{contactBotId}'";

            if (!playground)
                queryFilter += " and Live eq true";

            if (fileUploadId.HasValue)
                queryFilter += $" and FileId eq '{fileUploadId}'";


            if (filterAllTags != null && filterAllTags.Any())
            {
                // Each tag becomes an any() clause with single quotes doubled for OData, so a tag
                // it's becomes 'it''s'. All-tags clauses are joined with and; any-tags clauses are
                // joined with or.
                var allTagsFilter = string.Join(" and ", filterAllTags.Select(tag => "Tags/any(t: t eq '" + tag.Body?.Replace("'", "''") + "')"));
                queryFilter += $" and ({allTagsFilter})";
            }
            else if (filterAllTags != null && !filterAllTags.Any())
            {
                // An empty but non-null all-tags list means "only untagged documents"; null adds
                // no tag condition.
                queryFilter += " and not Tags/any()"; //filtrar todo lo que no tenga tags !!!!
            }

            if (filterAnyTags != null && filterAnyTags.Any())
            {
                var anyTagsFilter = string.Join(" or ", filterAnyTags.Select(tag => "Tags/any(t: t eq '" + tag.Body?.Replace("'", "''") + "')"));
                queryFilter += $" and ({anyTagsFilter})";
            }


            // Questions shorter than 10 characters return no hits, so they are answered without
            // context.
            if (searchText.Length < 10)
                return [];

            if (vectorSearch)
            {
                // The question is embedded with the embeddings service for this source, and the
                // first vector returned is matched against the VectorText field.
                var aiModel = _openAiMultiConnectionServices.GetEmbeddingsService(source);

                var resultEmbeddings = await aiModel.Service.GetEmbeddingsAsync(new EmbeddingRequest
                {
                    Options = new EmbeddingsOptions
                        (aiModel.EmbeddingsModel,
                        [searchText])
                });

                // PreFilter applies the OData filter before the vector match, so only documents
                // passing the filter are compared.
                var options = new SearchOptions
                {
                    Filter = queryFilter,
                    QueryType = SearchQueryType.Semantic,
                    Size = maxSize,
                    VectorSearch = new VectorSearchOptions
                    {
                        FilterMode = VectorFilterMode.PreFilter,
                        Queries =
                        {
                            new VectorizedQuery(resultEmbeddings.Value.Data.FirstOrDefault().Embedding.ToArray ())
                            {
                                Fields = { "VectorText" }
                            }
                        }
                    },
                    MinimumCoverage = minimumCoverage,
                    SemanticSearch = new SemanticSearchOptions
                    {
                        SemanticConfigurationName = _azureSearchKbSemantic
                    }
                };

                var result = await _searchDataIndexService.SearchAsync(searchText, options);
                likeEmbeddings.AddRange(result.OrderByDescending(x => x.Score));


                return likeEmbeddings;
            }
            else
            {
                var options = new SearchOptions
                {
                    Filter = queryFilter,
                    QueryType = SearchQueryType.Semantic,
                    Size = maxSize,
                    MinimumCoverage = minimumCoverage,
                    SemanticSearch = new SemanticSearchOptions
                    {
                        SemanticConfigurationName = _azureSearchKbSemantic
                    }
                };

                var result = await _searchDataIndexService.SearchAsync(searchText, options);

                likeEmbeddings.AddRange(result.OrderByDescending(x => x.Score));
                return likeEmbeddings;
            }
        }

        /// <summary>
        /// Semantic search over the plugins index using the keyword text. Returns hits by
        /// descending score, or none for empty text. No filter is set, so results are not narrowed
        /// to the bot.
        /// </summary>
        private async Task<List<SearchResult<SystemPlugins>>> GetPluginFromSearch(Guid contactBotId, string keywordTask)
        {
            List<SearchResult<SystemPlugins>> plugins = [];

            if (string.IsNullOrEmpty(keywordTask))
                return plugins;

            var options = new SearchOptions
            {
                QueryType = SearchQueryType.Semantic
            };

            var result = await _searchSystemPluginsService.SearchAsync(keywordTask, options);

            plugins.AddRange(result.OrderByDescending(x => x.Score));
            return plugins;
        }

        /// <summary>
        /// Concatenates chunks, in list order, under a Spanish heading, each with file name, page,
        /// paragraph when positive, and content. It stops at the first chunk that would push the
        /// block over maxTokens, so earlier chunks win and later, smaller ones are not tried. The
        /// returned double is the count ExceedsTokenLimit last wrote through ref.
        /// </summary>
        private Tuple<string, double> GetReferenceSystemPrompt(List<DataIndex> references, int maxTokens)
        {
            if (!references.Any())
                return new Tuple<string, double>("", 0);

            var registry = "Documentos proporcionados para utilizar como fuente de informacion:";
            double tokenCount = 0;

            foreach (var item in references)
            {
                var itemReg = "\n";
                itemReg += $"\n\nFileName: {item.FileName}\n Page: {item.Page}\n [PARAGRAPH]. \n Content:{item.Text}";

                if (item.Paragraph > 0)
                    itemReg = itemReg.Replace("[PARAGRAPH]", $" Paragraph: {item.Paragraph}");
                else
                    itemReg = itemReg.Replace("[PARAGRAPH]", "");

                if ((registry + itemReg).ExceedsTokenLimit(maxTokens, ref tokenCount))
                {
                    return new Tuple<string, double>(registry, tokenCount);
                }
                else
                    registry += itemReg;
            }

            return new Tuple<string, double>(registry, tokenCount);
        }

        /// <summary>
        /// Walks messages newest first and adds the non-empty ones; authors other than User become
        /// assistant messages. It stops after six messages, or once the serialized list exceeds
        /// maxTokens, with the message that crossed the limit still included. The list is reversed
        /// at the end so it reads oldest first.
        /// </summary>
        private Tuple<List<ChatRequestMessage>, double> PastMessages(List<ChatMsg> messages, int maxTokens)
        {
            List<ChatRequestMessage> promptMessages = [];
            double tokenCount = 0;

            foreach (var item in messages.OrderByDescending(x => x.CreatedAt))
            {
                switch (item.AuthorType)
                {
                    case ContactType.User:
                        if (!string.IsNullOrEmpty(item.Message))
                            promptMessages.Add(new ChatRequestUserMessage(item.Message));
                        break;
                    default:
                        if (!string.IsNullOrEmpty(item.Message))
                            promptMessages.Add(new ChatRequestAssistantMessage(item.Message));
                        break;
                }

                if (promptMessages.Count >= 6)
                    break;

                if (JsonSerializer.Serialize(promptMessages).ExceedsTokenLimit(maxTokens, ref tokenCount))
                    break;
            }

            promptMessages.Reverse();
            return new Tuple<List<ChatRequestMessage>, double>(promptMessages, tokenCount);
        }

        /// <summary>
        /// Posts the text to the language service's PII recognition endpoint and returns the first
        /// document's result, or null when no document comes back. Entities of category PersonType,
        /// Date or DateTime, and those below 0.5 confidence, are dropped, with their original text
        /// written back into RedactedText. The remaining entities are de-duplicated by category and
        /// text.
        /// </summary>
        private async Task<PiiEntityRecognitionResults> CheckPersonalInformation(string text)
        {
            string endpoint = _configuration["PiiCheck:Url"];
            string subscriptionKey = _configuration["PiiCheck:Key"];
            string requestBody = @"
        {
            ""kind"": ""PiiEntityRecognition"",
            ""parameters"": {
                ""modelVersion"": ""latest""
            },
            ""analysisInput"": {
                ""documents"": [
                    {
                        ""id"": ""1"",
                        ""language"": ""en"",
                        ""text"": ""[[PROMPT]]""
                    }
                ]
            }
        }";

            // Serializing the text as a JSON string and cutting off its outer quotes escapes it
            // for the template, so say "hi" becomes say \"hi\" and the body stays valid JSON.
            requestBody = requestBody.Replace("[[PROMPT]]", JsonSerializer.Serialize(text ?? string.Empty)[1..^1]);

            using HttpClient client = new();
            client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", subscriptionKey);
            var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(endpoint, content);
            string result = await response.Content.ReadAsStringAsync();

            // Follows results.documents[0]; any missing part yields null instead of throwing.
            var piiResult = JObject.Parse(result)["results"]?["documents"]?.FirstOrDefault()?.ToObject<PiiEntityRecognitionResults>();

            if (piiResult != null && piiResult.Entities.Any())
            {
                List<Domain.Entity> entitiesDelete = [];
                // Matches are collected and removed after the loop, because removing from Entities
                // while this Where is still enumerating it would throw.
                foreach (Domain.Entity entity in piiResult.Entities.Where(entity => entity.Category is "PersonType" or "Date" or "DateTime" || entity.ConfidenceScore < 0.5))
                {
                    // Puts the original wording back at the entity's offset, so only entities that
                    // stay in the list remain masked in RedactedText.
                    piiResult.RedactedText = piiResult.RedactedText.Remove(entity.Offset, entity.Length).Insert(entity.Offset, entity.Text);
                    entitiesDelete.Add(entity);
                }
                foreach (var item in entitiesDelete)
                {
                    piiResult.Entities.Remove(item);
                }
            }

            if (piiResult == null)
                return null;

            // Keeps the first entity of each category and text pair, so a value found twice is
            // reported once.
            var distinctEntities = piiResult.Entities
                .GroupBy(obj => new { obj.Category, obj.Text })
                .Select(group => group.First())
                .ToList();
            piiResult.Entities = distinctEntities;

            return piiResult;
        }

        #endregion

        #region "File Management"

        /// <summary>
        /// Blob path of an upload: files/botId/year/month/day/id.originalExtension.extension, with
        /// date parts taken unpadded from CreatedAt. For an xlsx upload asked for "txt", the name
        /// ends in ".xlsx.txt".
        /// </summary>
        private string GetFileUploadPath(FileUpload fileUpload, string extension = null)
        {
            return $"files/{fileUpload.ContactBotId}/{fileUpload.CreatedAt.Year}/{fileUpload.CreatedAt.Month}/{fileUpload.CreatedAt.Day}/{fileUpload.Id.ToString()}.{fileUpload.Extension}.{extension}";
        }
        #endregion
    }
}
