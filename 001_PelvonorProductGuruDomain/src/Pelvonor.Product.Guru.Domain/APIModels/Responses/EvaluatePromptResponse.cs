/*
 * Result of one prompt evaluation iteration: the prompt, configuration metadata id, a document
 * count and the boosted prompt results.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Responses
{
    public class EvaluatePromptResponse
    {
        public int Iteration { get; set; }
        public Guid ConfigurationFileMetadataId { get; set; }
        public string Prompt { get; set; }
        public int Documents { get; set; }
        public List<EvaluatePromptBoosted> NewPromptResults { get; set; }
    }
}
