/*
 * Processes a stored layout upload by id. It loads the layout record and its file bytes, imports
 * users from the file when the layout type matches the Users display name, and saves the resulting
 * status. It then emails the author a success or failure notice. The steps run in a fixed order
 * (fetch, import, update, send), so the email reflects the status returned by Update. Missing,
 * deleted or already finished layouts are skipped with no update or email.
 */
using System.Net;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.Layouts;
using Pelvonor.Product.Guru.Domain.Request;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application.Layouts;

public class ProcessLayoutServices : IProcessLayoutServices
{
    private readonly ILayoutTemplateServices _layoutTemplateServices;
    private readonly IUserServices _userServices;
    private readonly ISendEmailService _emailService;

    public ProcessLayoutServices(ILayoutTemplateServices layoutTemplateServices,
        IUserServices userServices,
        ISendEmailService emailService)
    {
        _layoutTemplateServices = layoutTemplateServices;
        _userServices = userServices;
        _emailService = emailService;
    }

    public async Task Process(Guid layoutId)
    {
        var (layout, file) = await _layoutTemplateServices.GetFile(layoutId);
        // Returning on Finished keeps a repeated call for the same id from importing the file
        // again.
        if (layout == null || layout.Deleted || layout.Status == (int)ProcessStatus.Finished)
        {
            return;
        }

        // If the display name is null, the fallback empty string matches only a layout whose type
        // is empty.
        if (layout.LayoutType == (LayoutType.Users.GetDisplayName() ?? ""))
        {
            var stream = new MemoryStream(file);
            var (result, status) = await _userServices.ImportFromFile(layout, stream, false);
            layout.Status = (int)status;
        }

        // Reassigning takes Author, Name and Status for the email from the saved record.
        layout = await _layoutTemplateServices.Update(layout);

        // Author and Name are interpolated into the HTML body below, so they are encoded first.
        var authorHtml = WebUtility.HtmlEncode(layout.Author);
        var nameHtml = WebUtility.HtmlEncode(layout.Name);

        // A layout that is not of the Users type keeps its non-finished status, so its author
        // receives the failure text.
        var body = layout.Status == (int)ProcessStatus.Finished
        ? $"<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"></head><body>\n <p>Dear {authorHtml},</p>\n    <br>\n    <p>We are pleased to inform you that the upload layout ({nameHtml}) processing has been completed successfully. The layout you submitted has been processed without any issues.</p>\n    <br>\n    <p>If you have any questions or require assistance, please feel free to reach out to our support team.</p>\n    <br>\n    <p>Thank you for your cooperation.</p>\n    <br>\n    <p>Best regards</p></body>\n</html>"
        : $"<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"></head><body>\n <p>Dear {authorHtml},</p>\n    <br>\n    <p>We regret to inform you that the upload layout ({nameHtml}) processing has encountered an error. Upon our attempt to process the layout you provided, we encountered unexpected issues.</p>\n    <br>\n    <p>Please take a moment to review the layout you submitted to ensure it meets the required specifications and formatting standards. If necessary, make any necessary adjustments and resubmit the layout for processing.</p>\n    <br>\n    <p>If you require any assistance or have any questions, please don't hesitate to contact our support.</p>\n    <br>\n    <p>Thank you for your attention to this matter.</p>\n    <br>\n    <p>Best regards<br>\n</p>\n</body>\n</html>";

        // TrackingId carries the layout id, and the author value is used directly as the
        // recipient.
        var emailMessage = new EmailMessageRequest()
        {
            TrackingId = layoutId,
            Country = "mx",
            AccountCode = "",
            AppName = "Pelvonor-weguru",
            ModuleName = "Pelvonor-weguru",
            AppDataList = new List<AppData>(),
            From = "notifications@mailer.example",
            To = layout.Author,
            Subject = "Layouts | Import users",
            Body = body,
        };

        await _emailService.SendEmailAsync(emailMessage);
    }
}
