/*
 * Identifies an uploaded file by id, along with free-text about-data and a source string.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class DocumentStructureRequest
    {
        public Guid FileUploadId { get; set; }
        public string AboutData { get; set; }
        public string Source { get; set; }
    }
}
