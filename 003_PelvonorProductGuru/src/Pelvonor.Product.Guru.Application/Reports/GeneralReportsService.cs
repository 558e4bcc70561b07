/*
 * Builds report files, wraps each in a zip archive, stores the archive in blob storage and emails
 * it as an attachment. The ChampHub report walks a fixed list of addresses, counts each user's
 * token records, built documents and prompt records through the Cosmos DB repositories, and writes
 * one CSV row per address. The prompt report loads every prompt record for a bot through the
 * prompt data service and writes it as an Excel workbook. Both reports share the same steps: a
 * GUID file name, a single archive entry under "Reporte/", upload to the container named by the
 * "Blob:Container" setting in a folder chosen by GetFileUploadPath, then one email. The feedback
 * report always throws.
 */
using Ionic.Zip;
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application.Reports
{

    public class GeneralReportsService : IGeneralReportsService
    {

        /// <summary>
        /// Collaborators injected through the constructor; the service keeps no other state between
        /// calls, so each report method builds its own streams and archive.
        /// </summary>
        private readonly IBlobService _blobService;
        private readonly IConfiguration _configuration;
        private readonly IPromptDataServices _promptDataServices;
        private readonly ISendEmailService _sendEmailService;
        private readonly ICosmosDbService<FileUpload> _fileUploadRepository;
        private readonly ICosmosDbService<TokenInformation> _tokenInformationRepository;
        private readonly ICosmosDbService<BuiltDocument> _buildDocumentRepository;
        private readonly ICosmosDbService<PromptData> _promptDataServicesRepository;

        public GeneralReportsService(IPromptDataServices promptDataServices, IConfiguration configuration, ISendEmailService sendEmailService, IBlobService blobService, ICosmosDbService<FileUpload> fileUploadRepository, ICosmosDbService<TokenInformation> tokenInformationRepository, ICosmosDbService<BuiltDocument> buildDocumentRepository, ICosmosDbService<PromptData> promptDataServicesRepository)
        {
            _promptDataServices = promptDataServices;
            _configuration = configuration;
            _sendEmailService = sendEmailService;
            _blobService = blobService;
            _fileUploadRepository = fileUploadRepository;
            _tokenInformationRepository = tokenInformationRepository;
            _buildDocumentRepository = buildDocumentRepository;
            _promptDataServicesRepository = promptDataServicesRepository;
        }

        /// <summary>
        /// Runs three repository queries per address, one after another, so the 55 listed addresses
        /// cost 165 queries before any file is produced.
        /// </summary>
        public async Task GenerateSpecificChampHubReport()
        {
            var excelData = new List<object>();

            var users = new List<string> { "user01@corp.example",
                                           "user02@corp.example",
                                           "user03@corp.example",
                                           "user04@corp.example",
                                           "user05@corp.example",
                                           "user06@corp.example",
                                           "user07@corp.example",
                                           "user08@corp.example",
                                           "user09@corp.example",
                                           "user10@corp.example",
                                           "user11@corp.example",
                                           "user12@corp.example",
                                           "user13@corp.example",
                                           "user14@corp.example",
                                           "user15@corp.example",
                                           "user16@corp.example",
                                           "user17@corp.example",
                                           "user18@corp.example",
                                           "user19@corp.example",
                                           "user20@corp.example",
                                           "user21@corp.example",
                                           "user22@corp.example",
                                           "user23@corp.example",
                                           "user24@corp.example",
                                           "user25@corp.example",
                                           "user26@corp.example",
                                           "user27@corp.example",
                                           "user28@corp.example",
                                           "user29@corp.example",
                                           "user30@corp.example",
                                           "user31@corp.example",
                                           "user32@corp.example",
                                           "user33@corp.example",
                                           "user34@corp.example",
                                           "user35@corp.example",
                                           "user36@corp.example",
                                           "user37@corp.example",
                                           "user38@corp.example",
                                           "user39@corp.example",
                                           "user40@corp.example",
                                           "user41@corp.example",
                                           "user42@corp.example",
                                           "user43@corp.example",
                                           "user44@corp.example",
                                           "user45@corp.example",
                                           "user46@corp.example",
                                           "user47@corp.example",
                                           "user48@corp.example",
                                           "user49@corp.example",
                                           "user50@corp.example",
                                           "user51@corp.example",
                                           "user52@corp.example",
                                           "user53@corp.example",
                                           "user54@corp.example",
                                           "user55@corp.example", };

            // Addresses are lowercased before querying because each filter below compares with ==,
            // so a stored value in a different case would not be matched or counted.
            foreach (var email in users.Select(e => e.ToLower()))
            {

                // Ordering by CreatedAt ascending makes First() the earliest and Last() the latest
                // record; for tokens created at 09:00, 12:00 and 18:00, the row gets 09:00 as
                // first, 18:00 as last and "3" as total.
                var tokensInformations = (await _tokenInformationRepository.GetItemsAsync(x => x.Email == email))
                    .OrderBy(x => x.CreatedAt).ToList();

                var buildDocuments = await _buildDocumentRepository.GetItemsAsync(x => x.Author == email);

                var promptData =
                    await _promptDataServicesRepository.GetItemsAsync(x => x.UserName == email );

                // Every value is formatted as a string so one column can carry either a count or
                // the fixed placeholder text used when the query returned nothing;
                // IntentConnections and NewVisitor are always empty strings.
                var newRow = new
                {
                    email,
                    FirstConection = tokensInformations.Any() ? $"{tokensInformations.First().CreatedAt}" : "No ha ingresado",
                    LastConection = tokensInformations.Any() ? $"{tokensInformations.Last().CreatedAt}" : "No ha ingresado",
                    TotalConnections = tokensInformations.Any() ? $"{tokensInformations.Count}" : "No ha ingresado",
                    IntentConnections = "",
                    NewVisitor = "",
                    Prompt = promptData.Any() ? $"{promptData.Count}" : "No ha ingresado",
                    Documents = buildDocuments.Any() ? $"{buildDocuments.Count}" : "No ha ingresado",

                };
                excelData.Add(newRow);
            }
            
            using var memoryStream = new MemoryStream();
            var excelManager = new ExcelManager();
            var result = excelManager.GenerateCsv(excelData);
            
            // The GUID gives each run a distinct name, so a new upload does not overwrite an
            // earlier report in the same blob folder.
            var fileNameGuid = Guid.NewGuid();
            const string fileExtension = ".csv";
            var fileName = fileNameGuid + fileExtension;

            using ZipFile zip = new ZipFile();

            try
            {
                // The report sits inside the archive under the "Reporte/" folder, and this is the
                // archive's only entry.
                zip.AddEntry($"Reporte/{fileName}", result);

            }
            catch (Exception)
            {

            }

            // The archive is saved to its own stream; ToArray() is called twice below, giving the
            // same bytes to both the upload and the attachment.
            MemoryStream output = new MemoryStream();
            zip.Save(output);

            // A GUID contains no dots, so the only ".csv" to replace is the extension, turning
            // "<guid>.csv" into "<guid>.zip".
            var zipName = fileName.Replace(fileExtension, ".zip");

            // The blob name becomes "reports/ChampHub/<guid>.zip" inside the configured container.
            await _blobService.Upload(_configuration["Blob:Container"], GetFileUploadPath("ChampHub") + $"{zipName}",
                output.ToArray());

            // The recipient field holds two addresses separated by a semicolon rather than a
            // single address.
            var emailData = new EmailMessageData
            {
                To = "report.owner1@corp.example;report.owner2@corp.example",
                Subject = "ChampHub Report",
                Body = "Attached is a report with ChampHub from Sample Assistant.",
                Country = "Default"
            };
            await _sendEmailService.SentEmailWithAttachment(emailData,
                output.ToArray(), $"{zipName}", useSendgrid: true);

        }

        /// <summary>
        /// botName selects which prompt records GetAll returns, while email is only the recipient
        /// of the finished report.
        /// </summary>
        public async Task GeneratePromptDataGeneralReport(string email, string botName)
        {
            var data = await _promptDataServices.GetAll(botName);

            using var memoryStream = new MemoryStream();
            var excelManager = new ExcelManager();
            var result = excelManager.GenerateExcel(data);

            // Same naming as the ChampHub report, but with ".xlsx", so the archive is again named
            // "<guid>.zip".
            var fileNameGuid = Guid.NewGuid();
            const string fileExtension = ".xlsx";
            var fileName = fileNameGuid + fileExtension;

            using ZipFile zip = new ZipFile();
            try
            {
                zip.AddEntry($"Reporte/{fileName}", result);

            }
            catch (Exception)
            {

            }
          
            MemoryStream output = new MemoryStream();
            zip.Save(output);

            var zipName = fileName.Replace(fileExtension, ".zip");

            // Stored as "reports/PromptsData/<guid>.zip" in the configured container.
            await _blobService.Upload(_configuration["Blob:Container"], GetFileUploadPath("Prompts") + $"{zipName}",
                output.ToArray());

            var emailData = new EmailMessageData
            {
                To = email,
                Subject = "Prompts Report",
                Body = "Attached is a report with Prompts from Sample Assistant.",
                Country = "Default"
            };
            // Both the upload and the email must succeed for the method to complete; a failure in
            // either stops it with the exception, after any earlier step has already taken effect.
            await _sendEmailService.SentEmailWithAttachment(emailData,
                output.ToArray(), $"{zipName}", useSendgrid: true);
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers get no feedback report.
        /// </summary>
        public Task GenerateFeedbackGeneralReport()
        {
            throw new NotSupportedException("The feedback report is not available.");
        }

        /// <summary>
        /// Maps a report type to its blob folder; any value other than "Prompts" or "ChampHub"
        /// falls through to the feedback folder, so "Other" yields "reports/Feedbacks/".
        /// </summary>
        private static string GetFileUploadPath(string type)
        {
            switch (type)
            {
                case "Prompts":
                    return $"reports/PromptsData/";
                case "ChampHub":
                    return "reports/ChampHub/";
                default:
                    return $"reports/Feedbacks/";
            }
        }
    }
}
