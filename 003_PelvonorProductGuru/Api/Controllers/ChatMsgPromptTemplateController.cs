/*
 * Stores and lists prompt templates under api/ChatMsgPromptTemplate through
 * IChatMsgPromptTemplateServices, open to any authenticated caller.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>The caller's saved prompts for a bot.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class ChatMsgPromptTemplateController : ControllerBase
    {
        private readonly IChatMsgPromptTemplateServices _promptTemplateServices;

        public ChatMsgPromptTemplateController(IChatMsgPromptTemplateServices promptTemplateServices)
        {
            _promptTemplateServices = promptTemplateServices;
        }

        [HttpPost("Create")]
        public async Task<IActionResult> Create(ChatMsgPromptTemplate template) => Ok(new { Data = await _promptTemplateServices.Create(template) });

        /// <summary>
        /// The owner comes from the caller's e-mail, not from a parameter, so only contactBotId is
        /// chosen by the request; Create, by contrast, passes the posted template on as it is.
        /// </summary>
        [HttpGet("Get")]
        public async Task<IActionResult> Get(Guid contactBotId) => Ok(new { Data = await _promptTemplateServices.Get(User.Email(), contactBotId) });
    }
}
