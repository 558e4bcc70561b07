/*
 * Prompt evaluation request: prompt text, configuration metadata id, a Guid-keyed value map,
 * about-data and source.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class EvaluatePromptRequest
    {
        public string AboutData {  get; set; }
        public string Prompt { get; set; }
        public Guid ConfigMetadataId { get; set; }
        public Dictionary<Guid, string> Values { get; set; }
        public string Source {  get; set; }
    }
}
