using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Application.Integrations;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>Calls for other systems.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class IntegrationController : ControllerBase
    {
        /// <summary>
        /// The controller demands only a valid token; no action requires a role.
        /// </summary>
        private readonly IIntegrationServices _integrationServices;

        public IntegrationController(IIntegrationServices integrationServices)
        {
            _integrationServices = integrationServices;
        }

        /// <summary>The text read from the file (its OCR result).</summary>
        [HttpGet("ocrFile")]
        public async Task<IActionResult> OcrFile(Guid fileUploadId)
        {
            var content = await _integrationServices.GetOcrFile(fileUploadId);
            // With no OCR content, File is an empty string; otherwise it is the bytes in base64.
            return Ok(new { File = content == null ? "" : Convert.ToBase64String(content) });
        }

        [HttpGet("fileUploadedFinished")]
        public async Task<IActionResult> FileUploadedFinished(Guid fileUploadId) =>
            Ok(new { Success = await _integrationServices.FileUploadedFinished(fileUploadId) });

        /// <summary>The bot's answer without its knowledge restriction, in the response.</summary>
        [HttpPost("answer")]
        public async Task<IActionResult> Answer(Guid botId, [FromBody] string prompt) =>
            Ok(new { Data = await _integrationServices.AnswerPromptWithoutRestriction(botId, prompt) });
    }
}
