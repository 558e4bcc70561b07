/*
 * Declares asynchronous operations that turn request models into lists of generated responses,
 * plus one that runs a kernel function and returns its text.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Application.SemanticKernel
{
    public interface ISemanticServices
    {
        Task<List<QandAResponse>> QandAGenerator(IntegratedQandARequest request);

        Task<List<PromptBoostedResponse>> PromptBoosterGenerator(PromptBoosterRequest request);

        /// <summary>
        /// Callers that omit iterations get 2.
        /// </summary>
        Task<List<Domain.APIModels.Responses.EvaluatePromptResponse>> EvaluateAndGeneratePrompts(EvaluatePromptRequest request, int iterations = 2);
        Task<string> ExecuteKernelFunction(SemanticFunctionProcessRequest processRequest);

    }
}
