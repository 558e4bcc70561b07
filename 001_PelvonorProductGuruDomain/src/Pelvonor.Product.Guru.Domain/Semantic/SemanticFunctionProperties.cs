/*
 * Function settings: a description, a prompt template and an optional response token limit.
 */
namespace Pelvonor.Product.Guru.Domain.Semantic
{
    public class SemanticFunctionProperties
    {
        public string Description {  get; set; }
        public string PromptTemplate { get; set; }
        public int? MaxTokenResponse { get; set; }
    }
}
