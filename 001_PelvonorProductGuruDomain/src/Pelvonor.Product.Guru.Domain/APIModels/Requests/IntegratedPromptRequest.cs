/*
 * Prompt to run against one uploaded file, identified by id, with a source string.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class IntegratedPromptRequest
    {
        public Guid FileUploadId { get; set; }
        public string Prompt { get; set; }
        public string Source { get; set; }
    }
}
