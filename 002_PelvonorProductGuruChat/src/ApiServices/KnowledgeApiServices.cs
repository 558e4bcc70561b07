/*
 * Wraps the remote API's knowledge-base endpoints for listing, fetching, downloading, publishing,
 * deleting and uploading file records tied to a contact bot. Each public method first puts a
 * bearer token from IApiAuthServices on the shared HttpClient's default headers. It then builds
 * its URL from the "ApiUrl" configuration value and, on success, reads one named property
 * ("Bases", "Data", "Count", "File" or "FileUpload") from the JSON body. A non-success status
 * gives null, false or an empty list, depending on the method. The list upload first checks the
 * remaining space, then sends files over 10 MB through UploadFileChunks in 5 MB pieces and smaller
 * ones as a single base64 request.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Pelvonor.Product.Guru.Chat.Models;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class KnowledgeApiServices : IKnowledgeApiServices
    {
        private readonly IApiAuthServices _apiAuthServices;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        /// <summary>
        /// The Authorization header is set on DefaultRequestHeaders, so the token written by one
        /// method stays on this client for every later request until the next method replaces it.
        /// </summary>
        private readonly HttpClient _httpClient;


        public KnowledgeApiServices(HttpClient httpClient, IApiAuthServices apiAuthServices, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _httpClient = httpClient;
            _apiAuthServices = apiAuthServices;
            _configuration = configuration;
        }

        /// <summary>
        /// Returns only whether the status code was a success; the response body is read but
        /// discarded.
        /// </summary>
        public async Task<bool> Delete(Guid fileUploadId)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var response = await _httpClient.DeleteAsync($"{_configuration["ApiUrl"]}/api/knowledgebase/deletebase/?id={fileUploadId}");

            await response.Content.ReadAsStringAsync();
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns the text of the response's "File" property, or null on a non-success status.
        /// JsonElement.ToString gives the plain value for a JSON string and the raw JSON text for
        /// an object or array.
        /// </summary>
        public async Task<string> DownloadFile(Guid fileUploadId, bool metadata)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var response = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}/api/knowledgebase/downloadbase?id={fileUploadId.ToString()}&metadata={metadata.ToString()}");
            if (!response.IsSuccessStatusCode) return null;
            var body = await response.Content.ReadAsStringAsync();

            using (JsonDocument doc = JsonDocument.Parse(body))
            {
                JsonElement root = doc.RootElement;
                // GetProperty throws KeyNotFoundException if the body has no "File" property;
                // names are matched case-sensitively.
                root = root.GetProperty("File");

                var result = root.ToString();
                return result;
            }

        }
        /// <summary>
        /// A take of 0 or less leaves the parameter off the query, so the server picks how many
        /// bases to return; take 5 appends "&amp;take=5".
        /// </summary>
        public async Task<List<FileUpload>> Get(Guid contactBotId, int take = 0)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var url = $"{_configuration["ApiUrl"]}/api/knowledgebase/getbases?contactBotId={contactBotId}";

            if (take > 0) url += $"&take={take}";

            var response = await _httpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();

                using (JsonDocument doc = JsonDocument.Parse(body))
                {
                    JsonElement root = doc.RootElement;

                    // System.Text.Json matches property names case-sensitively by default, so the
                    // "Bases" items must use FileUpload's member names as written, unless
                    // attributes say otherwise.
                    var result = JsonSerializer.Deserialize<List<FileUpload>>(root.GetProperty("Bases"));
                    return result;
                }
            }
            // default for a List is null, not an empty list, so callers must check for null.
            return default;
        }

        /// <summary>
        /// Fetches one record by id from the "Data" property and returns null on a non-success
        /// status.
        /// </summary>
        public async Task<FileUpload> Get(Guid fileUploadId)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var response = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}/api/knowledgebase/get?fileUploadId={fileUploadId}");
            if (response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();

                using (JsonDocument doc = JsonDocument.Parse(body))
                {
                    JsonElement root = doc.RootElement;

                    var result = JsonSerializer.Deserialize<FileUpload>(root.GetProperty("Data"));
                    return result;
                }
            }
            return default;
        }

        /// <summary>
        /// Returns a pair of "Count" and the "Data" list, or null on a non-success status.
        /// </summary>
        public async Task<Tuple<int, List<FileUpload>>> Get(TablePaginationState state)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            // The whole state object is serialized to JSON with Newtonsoft and escaped, so its
            // braces, quotes and commas survive as the single tableState query value.
            var tablePaginationState = Uri.EscapeDataString(Newtonsoft.Json.JsonConvert.SerializeObject(state));

            var response = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}" + $"/api/knowledgebase/getPaginated?tableState={tablePaginationState}");

            if (response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();

                using (JsonDocument doc = JsonDocument.Parse(body))
                {
                    JsonElement root = doc.RootElement;

                    var responseData = JsonSerializer.Deserialize<List<FileUpload>>(root.GetProperty("Data"));
                    var count = JsonSerializer.Deserialize<int>(root.GetProperty("Count"));
                    var result = Tuple.Create(count, responseData);
                    return result;
                }
            }

            return default;
        }


        /// <summary>
        /// Publish and UnPublish call the same GET endpoint. The interpolated bool is rendered as
        /// "True" or "False".
        /// </summary>
        public async Task<bool> Publish(Guid fileUploadId)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var response = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}/api/knowledgebase/PublishBase?id={fileUploadId.ToString()}&publish={true}");

            await response.Content.ReadAsStringAsync();
            return response.IsSuccessStatusCode;
        }

        public async Task<bool> UnPublish(Guid fileUploadId)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());
            // Unlike Publish, this method does not read the response body.
            var response = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}/api/knowledgebase/PublishBase?id={fileUploadId.ToString()}&publish={false}");
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns only the records the server accepted, in input order, and sends the files one
        /// after another. The list is empty if the size query fails, the space check rejects the
        /// batch, or every upload fails.
        /// </summary>
        public async Task<List<FileUpload>> Upload(List<Tuple<CustomBrowserFile, byte[]>> selectedFiles, Guid contactBotId)
        {
            var listResponse = new List<FileUpload>();
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var totalSizeResponse = await _httpClient.GetAsync($"{_configuration["ApiUrl"]}/api/knowledgebase/GetTotalDocumentsSize?contactBotId={contactBotId}");

            if (totalSizeResponse.IsSuccessStatusCode)
            {
                // Parsed as dynamic with Newtonsoft, so AvailableSpace and Validation are looked
                // up by name at runtime.
                dynamic totalSizeContext = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await totalSizeResponse.Content.ReadAsStringAsync());

                var availableSpace = totalSizeContext.AvailableSpace;
                bool validation = totalSizeContext.Validation;

                // Total selected size in megabytes. For example, files of 3,145,728 and 1,572,864
                // bytes give 4.5.
                var sizeInMb = selectedFiles.Sum(tuple => tuple.Item1.BrowserFile.Size) / (1024.0 * 1024.0);

                // When Validation is false, the space check is skipped. Otherwise the available
                // space must be strictly greater than the batch size, so a batch that exactly
                // fills it is rejected. The comparison on the dynamic value is resolved at
                // runtime.
                if (!validation || availableSpace > sizeInMb)
                {
                    foreach (var selectedFile in selectedFiles)
                    {
                        var file = selectedFile.Item1;

                        // This placeholder is replaced in both branches below.
                        var response = new HttpResponseMessage();

                        // The threshold is 10,485,760 bytes. A file of exactly that size still
                        // goes as one request.
                        if (file.BrowserFile.Size > (10 * 1048576))
                        {
                            // Gives the response of the last chunk sent, or of the first chunk
                            // that failed. Its body must also carry a "FileUpload" property for
                            // the record to be collected.
                            response = await UploadFileChunks(file, selectedFile.Item2, contactBotId);
                        }
                        else
                        {
                            var fileUpload = new FileUpload
                            {
                                Author = "system",
                                Live = false,
                                FileName = Path.GetFileNameWithoutExtension(file.BrowserFile.Name),
                                Size = file.BrowserFile.Size,
                                Extension = Path.GetExtension(file.BrowserFile.Name).TrimStart('.'),
                                ContactBotId = contactBotId,
                                SanitizeData = file.SanitizeData
                            };
                            // The bytes travel as text produced by ConvertFileToBase64 inside the
                            // JSON body.
                            var uploadRequest = new FileUploadRequest
                            {
                                FileUpload = fileUpload,
                                Content = await selectedFile.Item2.ConvertFileToBase64()
                            };

                            response = await _httpClient.PostAsJsonAsync(_configuration["ApiUrl"] + "/api/knowledgebase/uploadfile", uploadRequest);
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            var bodyContext = await response.Content.ReadAsStringAsync();

                            using (JsonDocument doc = JsonDocument.Parse(bodyContext))
                            {
                                JsonElement context = doc.RootElement;
                                var fileUploadItem = JsonSerializer.Deserialize<FileUpload>(context.GetProperty("FileUpload"));

                                // A null record is skipped, so the result can be shorter than the
                                // input even when every status was a success.
                                if (fileUploadItem != null)
                                    listResponse.Add(fileUploadItem);
                            }
                        }
                    }
                }
            }

            return listResponse;
        }

        /// <summary>
        /// Always sends a single request, with no size check and no chunking, whatever the file's
        /// size. Returns null on failure or when the "FileUpload" property deserializes to null.
        /// </summary>
        public async Task<FileUpload> Upload(Tuple<CustomBrowserFile, byte[]> selectedFile, Guid contactBotId)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var file = selectedFile.Item1;

            var fileUpload = new FileUpload
            {
                Author = "system",
                Live = false,
                FileName = Path.GetFileNameWithoutExtension(file.BrowserFile.Name),
                Size = file.BrowserFile.Size,
                Extension = Path.GetExtension(file.BrowserFile.Name).TrimStart('.'),
                ContactBotId = contactBotId,
                SanitizeData = file.SanitizeData
            };
            var uploadRequest = new FileUploadRequest
            {
                FileUpload = fileUpload,
                Content = await selectedFile.Item2.ConvertFileToBase64()
            };

            var response = await _httpClient.PostAsJsonAsync(_configuration["ApiUrl"] + "/api/knowledgebase/uploadfile", uploadRequest);

            if (response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();

                using (JsonDocument doc = JsonDocument.Parse(body))
                {
                    JsonElement root = doc.RootElement;
                    var fileUploadRes = JsonSerializer.Deserialize<FileUpload>(root.GetProperty("FileUpload"));
                    if (fileUploadRes != null)
                        return fileUploadRes;
                }
            }

            return null;
        }

        /// <summary>
        /// Posts the caller's request unchanged, and reads the reply the same way as the other
        /// upload methods.
        /// </summary>
        public async Task<FileUpload> Upload(FileUploadRequest request)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await _apiAuthServices.GetToken());

            var response = await _httpClient.PostAsJsonAsync(_configuration["ApiUrl"] + "/api/knowledgebase/uploadfile", request);

            if (response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync();

                using (JsonDocument doc = JsonDocument.Parse(body))
                {
                    JsonElement root = doc.RootElement;
                    var fileUploadRes = JsonSerializer.Deserialize<FileUpload>(root.GetProperty("FileUpload"));
                    if (fileUploadRes != null)
                        return fileUploadRes;
                }
            }

            return null;
        }


        /// <summary>
        /// Sends the bytes as a run of sequential chunk requests that share one fresh
        /// FileIdentifier. Chunk numbers are 1-based and the last chunk is flagged as final.
        /// Sending stops at the first failing status.
        /// </summary>
        private async Task<HttpResponseMessage> UploadFileChunks(CustomBrowserFile file, byte[] fileBytes, Guid contactBotId)
        {
            int chunkSize = 1 * 1048576 * 5; // 5 MB
            // The count comes from BrowserFile.Size, but the slices come from fileBytes.Length.
            // For example, 12,582,912 bytes gives ceil(2.4) = 3 chunks of 5 MB, 5 MB and 2 MB.
            int totalChunks = (int)Math.Ceiling((double)file.BrowserFile.Size / chunkSize);
            string fileName = Path.GetFileNameWithoutExtension(file.BrowserFile.Name);
            string extension = Path.GetExtension(file.BrowserFile.Name).TrimStart('.');
            Guid fileIdentifier = Guid.NewGuid();

            var response = new HttpResponseMessage();

            for (int chunkNumber = 0; chunkNumber < totalChunks; chunkNumber++)
            {
                var offset = (chunkNumber) * chunkSize;
                // Clamps the final slice to the bytes that remain. In the 12 MB example, the third
                // chunk starts at offset 10,485,760 and takes 2,097,152 bytes.
                var bytesLeft = offset + chunkSize > fileBytes.Length
                                      ? fileBytes.Length - offset
                                      : chunkSize;
                // The range slice copies the bytes into a new array, which becomes ChunkData.
                var chunkData = fileBytes[offset..(offset + bytesLeft)];

                bool isFinalChunk = chunkNumber == totalChunks - 1;

                var chunkRequest = new FileUploadChunkRequest
                {
                    FileName = fileName,
                    ChunkNumber = chunkNumber + 1,
                    TotalChunks = totalChunks,
                    IsFinalChunk = isFinalChunk,
                    ChunkData = chunkData,
                    Size = file.BrowserFile.Size,
                    Extension = extension,
                    ContactBotId = contactBotId,
                    SanitizeData = file.SanitizeData,
                    FileIdentifier = fileIdentifier,
                };


                // Each chunk is awaited before the next one is sent, so the server receives them
                // in order.
                response = await _httpClient.PostAsJsonAsync(_configuration["ApiUrl"] + "/api/knowledgebase/uploadFileChunks", chunkRequest);

                if (!response.IsSuccessStatusCode)
                    return response;
            }


            // On full success this is the final chunk's response, which the caller reads for the
            // created record.
            return response;

        }
    }
}
