/*
 * Q&A request on one uploaded file, with questions keyed by Guid, about-data and a source.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class IntegratedQandARequest
    {
        public Guid FileUploadId { get; set; }
        public string AboutData { get; set; }
        public Dictionary<Guid, string> Questions { get; set; }
        public string Source { get; set; }
    }
}
