/*
 * Runs a semantic function on one uploaded file using the prompt, about-data and source, with the
 * function's description, template and token limit in FunctionProperties.
 */
using Pelvonor.Product.Guru.Domain.Semantic;

namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class SemanticFunctionProcessRequest
    {
        public Guid FileUploadId { get; set; }
        public string AboutData { get; set; }
        public string Prompt { get; set; }
        public string Source { get; set; }
        public SemanticFunctionProperties FunctionProperties { get; set; }
    }
}
