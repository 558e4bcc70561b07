/*
 * Applies a list of prompt booster templates to one uploaded file, with about-data and a source.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class PromptBoosterRequest
    {
        public Guid FileUploadId { get; set; }
        public string AboutData { get; set; }
        public List<PromptBoosterTemplate> Prompts { get; set; }
        public string Source { get; set; }
    }
}
