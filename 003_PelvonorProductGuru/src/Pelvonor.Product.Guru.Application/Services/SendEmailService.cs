/*
 * Sends email in two ways: SendEmailAsync posts the request as JSON to a configured email
 * endpoint, while SentEmailWithAttachment stores one file in blob storage and then sends through
 * SendGrid. The attachment path is upload first, then send. SendWithSendgrid reads each file back
 * from the same container and key that were used for the upload, so the upload must finish before
 * the send. Settings come from IConfiguration under the Email, Blob and Storage sections.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.Request;

namespace Pelvonor.Product.Guru.Application
{
    public class SendEmailService : ISendEmailService
    {
        IConfiguration _config;  
        private readonly IBlobService _blobFileService;

        public SendEmailService(IConfiguration configuration)
        {
             _config = configuration;
            // The blob client is built from the "Storage:Default" section. The same instance
            // writes attachments in SentEmailWithAttachment and reads them in SendWithSendgrid.
            _blobFileService = new BlobService(_config, "Storage:Default");
        }

        public async Task<string> SendEmailAsync(EmailMessageRequest request)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("AccessKey", Guid.NewGuid().ToString());
            client.DefaultRequestHeaders.Add("AppName", "Pelvonor-weguru");
            client.DefaultRequestHeaders.Add("Country", "mx");


            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            // The target URL comes from configuration on every call, so a changed
            // "Email:ServiceUrl" value takes effect without rebuilding the service.
            var _urlBase = _config["Email:ServiceUrl"];

            using var response = await client.PostAsync(_urlBase, content);
            var result = await response.Content.ReadAsStringAsync();

            // The caller gets the status code name, such as "OK" or "BadRequest", rather than the
            // response body, and a non-success status is returned instead of thrown.
            var _response = response.StatusCode.ToString();

            return _response;
        }
        /// <summary>
        /// Replaces any existing Attach on emailMessageData with a single file, uploads the bytes,
        /// then sends. It returns an empty string once SendGrid accepts the message, and any
        /// failure comes out as an exception.
        /// </summary>
        public async Task<string> SentEmailWithAttachment(EmailMessageData emailMessageData, byte[] file, string name, bool useSendgrid = true)
        {      

               emailMessageData.Attach = new AttachmentFiles()
               {
                   Container = _config["Blob:Container"],
                   Files = new List<AttachedFile>(),
               };

               emailMessageData.Attach.Files.Add(new AttachedFile()
               {
                       FileName = name,
                       Path= $"Attachment/{emailMessageData.Country}/{DateTime.Now.Year}/{DateTime.Now.Month}/{DateTime.Now.Day}/"
               });

               foreach (var item in emailMessageData.Attach.Files)
               {
                   // The key here, Path + FileName, must match the key SendWithSendgrid reads, or
                   // the attachment fetch will fail.
                   await _blobFileService.Upload(emailMessageData.Attach.Container, item.Path + item.FileName, file);
               }

                emailMessageData.From = "notifications@sender.example";
                await SendWithSendgrid(emailMessageData);
              
            return "";
        }

        private async Task SendWithSendgrid( EmailMessageData msgData)
        {     
            string apiKey = _config["Email:Sendgrid:ApiKey"];

            var client = new SendGrid.SendGridClient(apiKey, _config["Email:Sendgrid:Host"]);

            var from = new SendGrid.Helpers.Mail.EmailAddress(msgData.From, "Pelvonor-weguru");
            var subject = msgData.Subject;
            var to = msgData.To.Split(';').Select(addr => new SendGrid.Helpers.Mail.EmailAddress(addr)).ToList();

            var htmlContent = msgData.Body;
            // The plain-text part is left empty, so only the HTML body carries content.
            var msg = SendGrid.Helpers.Mail.MailHelper.CreateSingleEmailToMultipleRecipients(from, to, subject, "", htmlContent);

            if (msgData.Attach != null)
            {
                msg.Attachments = new List<SendGrid.Helpers.Mail.Attachment>();
                foreach (var item in msgData.Attach.Files) 
                {
                    // Each attachment is downloaded again from blob storage and sent
                    // base64-encoded as a generic binary download.
                    var file = await _blobFileService.GetBytes(msgData.Attach.Container, item.Path + item.FileName);
                    msg.Attachments.Add(new SendGrid.Helpers.Mail.Attachment
                    {
                        Content = Convert.ToBase64String(file),
                        Filename = item.FileName,
                        Type = "application/octet-stream",
                        Disposition = "attachment",
                    });
                }
            }

            // CallbackParam travels as the custom argument "PK", so it can be matched to this
            // message in SendGrid events.
            msg.CustomArgs = new Dictionary<string, string>()
            {
                { "PK", msgData.CallbackParam }               
            };

            var response = await client.SendEmailAsync(msg);
            if (!response.IsSuccessStatusCode)
                throw new Exception($"SendGrid answered {response.StatusCode}: {await response.Body.ReadAsStringAsync()}");
        }
    }
}
