/*
 * Pairs an original prompt and a rewritten one with the expected and obtained values, linked by
 * file upload and configuration metadata ids.
 */
namespace Pelvonor.Product.Guru.Domain
{
    public class EvaluatePromptBoosted
    {
        public Guid FileUploadId { get; set; }
        public Guid ConfigurationFileMetadataId { get; set; }
        public string OriginalPrompt { get; set; }
        public string NewPrompt { get; set; }
        public string ExpectedValue { get; set; }
        public string ObteinedValue { get; set; }
    }
}
