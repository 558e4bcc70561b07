/*
 * Uploads a file as its FileUpload record, its content as text and a source string.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class FileUploadRequest
    {
        public FileUpload FileUpload { get; set; }
        public string Content { get; set; }
        public string Source { get; set; }
    }
}
