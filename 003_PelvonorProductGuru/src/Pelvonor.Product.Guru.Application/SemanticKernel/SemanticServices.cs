/*
 * Reads uploaded files as UTF-8 text and sends them, with questions or prompts, to kernel
 * functions on a kernel chosen by the request's source. Model exchanges are recorded through
 * IPromptDataServices. QandAGenerator and PromptBoosterGenerator are thin wrappers over the
 * GetResponse and GetPromptBoostedResponse helpers. EvaluateAndGeneratePrompts repeatedly improves
 * a prompt against one random file and then tests the improved prompt on every file.
 * ExecuteKernelFunction runs a caller-supplied prompt definition. Failures are handled differently
 * by path: GetPromptBoostedResponse and ExecuteKernelFunction turn exceptions into empty results,
 * while GetResponse lets them reach the caller.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;
using Pelvonor.Product.Guru.Domain.APIModels.Responses;
using Newtonsoft.Json;
using Pelvonor.Product.Guru.Application.SemanticKernel.SemanticFunctions;
using System.Text;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Connectors.OpenAI;

namespace Pelvonor.Product.Guru.Application.SemanticKernel
{
    public class SemanticServices : ISemanticServices
    {
        private readonly IFileUploadServices _fileUploadServices;
        private readonly IOpenAiMultiConnectionServices _openAiMultiConnection;
        private readonly IPromptDataServices _promptDataServices;

        public SemanticServices(IFileUploadServices fileUploadServices, IOpenAiMultiConnectionServices openAiMultiConnection, IPromptDataServices promptDataServices)
        {
            _fileUploadServices = fileUploadServices;
            _openAiMultiConnection = openAiMultiConnection;
            _promptDataServices = promptDataServices;
        }

        /// <summary>
        /// The file is passed on so that the logged record carries its tenant, bot and file fields.
        /// </summary>
        public async Task<List<QandAResponse>> QandAGenerator(IntegratedQandARequest request)
        {
            // Retrieval of the Authorized FileUpload
            (FileUpload file, byte[] bytes) = await _fileUploadServices.GetFile(request.FileUploadId, true);

            // Process and Return the response
            return await GetResponse(request.Questions, Encoding.UTF8.GetString(bytes), request.AboutData, request.Source, file);
        }

        /// <summary>
        /// No FileUpload is passed on, so the logged record for this call has no file fields.
        /// </summary>
        public async Task<List<PromptBoostedResponse>> PromptBoosterGenerator(PromptBoosterRequest request)
        {
            // Retrieval of the Authorized FileUpload
            var fileUploadFound = await _fileUploadServices.GetFile(request.FileUploadId, true);

            // Process and Return the response
            return await GetPromptBoostedResponse(request.Prompts, 
                Encoding.UTF8.GetString(fileUploadFound.Item2), 
                request.AboutData, 
                request.Source);
        }

        /// <summary>
        /// request.Values maps file ids to expected answers. The improved prompt from each
        /// iteration becomes the input of the next. With the default of 2, the result holds at most
        /// two entries.
        /// </summary>
        public async Task<List<EvaluatePromptResponse>> EvaluateAndGeneratePrompts(EvaluatePromptRequest request, int iterations = 2)
        {
            int iteration = 1;
            Random rnd = new Random();

            List<EvaluatePromptResponse> result = new List<EvaluatePromptResponse>();
            string promptBoostedString = "";
            // Files are loaded once and reused in every iteration. With an empty list, rnd.Next(0,
            // 0) returns 0 and the indexing below throws.
            var files = await _fileUploadServices.GetFiles(request.Values.Select(x => x.Key), true);
            while (iteration <= iterations)
            {
                // The original prompt is used on the first pass, and again whenever a previous
                // boost returned an empty ImprovedPrompt.
                if (string.IsNullOrEmpty(promptBoostedString))
                {
                    promptBoostedString = request.Prompt;
                }

                // The upper bound is exclusive, so the index stays within 0 to Count - 1.
                var itemIndex = rnd.Next(0, files.Count);

                // Retrieval of the Authorized FileUpload
                (FileUpload file, byte[] bytes) = files[itemIndex];

                // Process in order to have an sustainable prompt
                var promptBoosted = new List<PromptBoosterTemplate>(){
                    new PromptBoosterTemplate(){
                        Id = file.Id,
                        Prompt = promptBoostedString,
                        ExpectedValue = request.Values[file.Id]
                    }
                };


                // Process the instructions to return the prompt boosted
                var promptBoostedResponse = await GetPromptBoostedResponse(promptBoosted, Encoding.UTF8.GetString(bytes), request.AboutData, request.Source);

                ////// Error Handling
                if (promptBoostedResponse == null || !promptBoostedResponse.Any())
                {
                    // A failed boost still uses up an iteration but adds no entry. Because
                    // GetPromptBoostedResponse returns an empty list on exceptions, those failures
                    // end up here.
                    iteration++;
                    continue;
                }

                // Only one template was sent, so only the first response is used.
                var pbResponse = promptBoostedResponse.FirstOrDefault();
                promptBoostedString = pbResponse.ImprovedPrompt;

                // The prompt echoed back by the model is recorded as OriginalPrompt.
                var oldPrompt = pbResponse.Prompt;
                List<EvaluatePromptBoosted> evaluatedResults = new List<EvaluatePromptBoosted>();
                // One question call runs per file, all at once. Results are added in completion
                // order, so NewPromptResults need not follow the order of request.Values. An
                // exception from any call escapes through WhenAll.
                await Task.WhenAll(request.Values.Select(async pbRequest =>
                {

                    (FileUpload file, byte[] bytes) = files.FirstOrDefault(x => x.Item1.Id == pbRequest.Key);


                    // Process in order to have an sustainable prompt
                    var promptsValuesOfInterest = new Dictionary<Guid, string>
                    {
                        { pbRequest.Key, promptBoostedString }
                    };

                    // The improved prompt is asked as the single question, keyed by the file id.
                    // No file is passed, so these records have no file fields.
                    QandAResponse qAndAResponse = (await GetResponse(promptsValuesOfInterest, Encoding.UTF8.GetString(bytes), request.AboutData, request.Source)).FirstOrDefault();

                    EvaluatePromptBoosted evaluatedPromptBoosted = new EvaluatePromptBoosted()
                    {
                        FileUploadId = pbRequest.Key,
                        ConfigurationFileMetadataId = request.ConfigMetadataId,
                        ObteinedValue = qAndAResponse.Value,
                        ExpectedValue = pbRequest.Value,
                        NewPrompt = promptBoostedString,
                        OriginalPrompt = oldPrompt,
                    };
                    // The lambdas can finish concurrently, and List is not thread-safe, so
                    // additions are serialized.
                    lock (evaluatedResults)
                    {
                        evaluatedResults.Add(evaluatedPromptBoosted);
                    }
                }));
                result.Add(new EvaluatePromptResponse()
                {
                    Iteration = iteration,
                    ConfigurationFileMetadataId = request.ConfigMetadataId,
                    Prompt = promptBoostedString,
                    Documents = request.Values.Count,
                    NewPromptResults = evaluatedResults.ToList()
                });
                iteration++;
            }

            return result;
        }

        /// <summary>
        /// A missing file or empty content gives an empty context. Errors from GetFile happen
        /// outside the try and propagate. Any later failure, including logging, returns "".
        /// </summary>
        public async Task<string> ExecuteKernelFunction(SemanticFunctionProcessRequest processRequest)
        {
            string contextData = "";
            // Retrieval of the Authorized FileUpload
            (FileUpload file, byte[] bytes) = await _fileUploadServices.GetFile(processRequest.FileUploadId, true);
            if (file != null && bytes.Length > 0)
            {
                contextData = Encoding.UTF8.GetString(bytes);
            }
            try
            {
                // Process in order to have an sustainable prompt
                OpenAiKernelData kernelData = await _openAiMultiConnection.GetKernel(processRequest.Source);

                // The context is laid out as "Context:" followed by a newline, the text and a
                // blank line, the same layout the helpers use.
                var context = $"Context:{Environment.NewLine} {contextData}{Environment.NewLine}{Environment.NewLine}";
                // Process the instructions to return the return the response

                var result = await KernelFunctionExecutor.Run(kernelData.Kernel, context, processRequest.AboutData, processRequest.FunctionProperties);
                // The request's Prompt is logged as the prompt, while the function itself runs
                // FunctionProperties' template.
                await CreateRecordPromptData(processRequest.AboutData, processRequest.Source, file, context, result, processRequest.Prompt);
                return result;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        #region [HELPERS]
        /// <summary>
        /// The questions are serialized as a JSON object that maps ids to question text, and sent
        /// ahead of the context.
        /// </summary>
        private async Task<List<QandAResponse>> GetResponse(Dictionary<Guid, string> questions, string contextData, string about, string source = null, FileUpload fileUpload = null)
        {

            // Process in order to have an sustainable prompt
            OpenAiKernelData kernelData = await _openAiMultiConnection.GetKernel(source);
            var qAndA = $"Questions:{Environment.NewLine} {JsonConvert.SerializeObject(questions)} {Environment.NewLine}{Environment.NewLine}";
            var context = $"Context:{Environment.NewLine} {contextData}{Environment.NewLine}{Environment.NewLine}";

            // Process the instructions to return the return the response
            var result = await KeyValueExtract.Run(kernelData.Kernel, qAndA + context, about);


            // Logging happens before parsing. A reply that is not a JSON array of QandAResponse is
            // therefore recorded, and then makes DeserializeObject throw to the caller.
            await CreateRecordPromptData(about, source, fileUpload, context, result, qAndA);
            return JsonConvert.DeserializeObject<List<QandAResponse>>(result);
        }


        /// <summary>
        /// Parsing happens before logging here. An unreadable reply is not recorded and becomes an
        /// empty list.
        /// </summary>
        private async Task<List<PromptBoostedResponse>> GetPromptBoostedResponse(List<PromptBoosterTemplate> prompts, string contextData, string about, string source = null, FileUpload fileUpload = null)
        {
            try
            {
                // Process in order to have an sustainable prompt
                OpenAiKernelData kernelData = await _openAiMultiConnection.GetKernel(source);

                var promptsToBoost = $"Prompts:{Environment.NewLine} {JsonConvert.SerializeObject(prompts)}{Environment.NewLine}{Environment.NewLine}";
                var context = $"Context:{Environment.NewLine} {contextData}{Environment.NewLine}{Environment.NewLine}";

                // Process the instructions to return the response
                var response = await PromptBooster.Run(kernelData.Kernel, promptsToBoost + context, about);
                var answer = JsonConvert.DeserializeObject<List<PromptBoostedResponse>>(response);

                await CreateRecordPromptData(about, source, fileUpload, context, response, promptsToBoost);

                return answer;
            }
            catch (Exception ex)
            {
                return new List<PromptBoostedResponse>();
            }

        }

        /// <summary>
        /// MasterPrompt joins the about text and the context with a newline. File, tenant, bot and
        /// ExternalApplication fields are set only when a FileUpload is supplied.
        /// </summary>
        private async Task CreateRecordPromptData(string about, string source, FileUpload fileUpload, string context, string result, string prompt)
        {
            PromptData promptData = new PromptData()
            {
                MasterPrompt = about + "\n" + context,
                LlmResponse = result,
                Prompt = prompt,
                Source = source,
                CreatedAt = DateTime.UtcNow,
                ChangedAt = DateTime.UtcNow
            };

            if (fileUpload != null)
            {
                promptData.ContactBotId = fileUpload.ContactBotId;
                promptData.ExternalApplication = source;
                promptData.TenantId = fileUpload.TenantId;
                promptData.FileUploadId = fileUpload.Id;
                promptData.FileUploadName = fileUpload.FileName;
            }

            await _promptDataServices.ProcessData(promptData);
        }

        #endregion
    }
}
