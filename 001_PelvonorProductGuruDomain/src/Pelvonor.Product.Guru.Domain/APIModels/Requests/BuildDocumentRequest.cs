/*
 * Carries a built document and its raw template content in one request.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class BuildDocumentRequest
    {
        public BuiltDocument Document { get; set; }
        public string TemplateContent { get; set; }
    }
}
