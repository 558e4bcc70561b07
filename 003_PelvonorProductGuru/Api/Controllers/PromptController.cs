using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>
    /// The answer streams to the page through the hub, to the connections logged in with the token's "JWT ID";
    /// the HTTP answer returns when generation ends. Header "Source": GuruFront, or GuruBack for an embedded chat.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class PromptController : ControllerBase
    {
        private readonly IPromptServices _promptServices;
        private readonly IBotServices _botServices;

        public PromptController(IPromptServices promptServices, IBotServices botServices)
        {
            _promptServices = promptServices;
            _botServices = botServices;
        }

        [Authorize(Roles = "Chat with Bots")]
        [HttpPost("Answer")]
        public async Task<IActionResult> Answer(PromptRequest prompt) => Ok(new { Data = await _promptServices.AnswerPrompt(FromCaller(prompt)) });

        /// <summary>The anonymous conversation, for a bot that allows anonymous use.</summary>
        [AllowAnonymousToken]
        [HttpPost("AnswerEmbeddedAnonymous")]
        public async Task<IActionResult> AnswerEmbeddedAnonymous(PromptRequest prompt)
        {
            if (!await _botServices.AllowAnonymousConection(prompt.ContactBotId))
                return Forbid();

            return Ok(new { Data = await _promptServices.AnswerPrompt(FromCaller(prompt)) });
        }

        /// <summary>A question about one file, answered in the response (integration).</summary>
        [HttpPost("AnswerFromFile")]
        public async Task<IActionResult> AnswerFromFile(IntegratedPromptRequest request) =>
            Ok(new { Data = await _promptServices.AnswerPromptFromSpecificFile(request) });

        /// <summary>"Data" holds the template JSON-encoded once more: the Chat reads it with ToString() and deserialises a string.</summary>
        [HttpGet("GetGuruTemplate")]
        public async Task<IActionResult> GetGuruTemplate() => Ok(new { Data = JsonSerializer.Serialize(await _promptServices.GetGuruGeneralBot()) });

        private PromptRequest FromCaller(PromptRequest prompt)
        {
            prompt.UserName = User.Email();
            prompt.TokenId = User.SessionId();
            prompt.Source = Request.Headers["Source"].FirstOrDefault() ?? prompt.Source;
            return prompt;
        }
    }
}
