/*
 * Exposes Semantic Kernel operations under api/Semantic for any authenticated caller. Each action
 * passes its request body straight to one ISemanticServices method and wraps the result as Data.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Application.SemanticKernel;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>Semantic Kernel functions over one file, for other systems.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class SemanticController : ControllerBase
    {
        private readonly ISemanticServices _semanticServices;

        public SemanticController(ISemanticServices semanticServices)
        {
            _semanticServices = semanticServices;
        }

        [HttpPost("QandA")]
        public async Task<IActionResult> QandA(IntegratedQandARequest request) => Ok(new { Data = await _semanticServices.QandAGenerator(request) });

        [HttpPost("promptBooster")]
        public async Task<IActionResult> PromptBooster(PromptBoosterRequest request) => Ok(new { Data = await _semanticServices.PromptBoosterGenerator(request) });

        /// <summary>
        /// iterations comes from the query string and defaults to 2 when absent; it is not checked,
        /// so zero or a negative value reaches the service as given.
        /// </summary>
        [HttpPost("evaluatePrompt")]
        public async Task<IActionResult> EvaluatePrompt(EvaluatePromptRequest request, int iterations = 2) =>
            Ok(new { Data = await _semanticServices.EvaluateAndGeneratePrompts(request, iterations) });

        /// <summary>
        /// Like the other actions here, it adds no caller identity or tenant to the request.
        /// </summary>
        [HttpPost("executeFunction")]
        public async Task<IActionResult> ExecuteFunction(SemanticFunctionProcessRequest request) =>
            Ok(new { Data = await _semanticServices.ExecuteKernelFunction(request) });
    }
}
