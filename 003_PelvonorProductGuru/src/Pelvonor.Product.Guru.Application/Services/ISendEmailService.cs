/*
 * Contract for sending e-mail. Attachments can be sent with or without SendGrid, and SendGrid is
 * the default.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.Request;

namespace Pelvonor.Product.Guru.Application
{
    public interface ISendEmailService
    {
        Task<string> SendEmailAsync(EmailMessageRequest request);
        Task<string> SentEmailWithAttachment(EmailMessageData emailMessageData, byte[] file, string name, bool useSendgrid = true);
    }
}
