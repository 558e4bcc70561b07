/*
 * Routes chat message feedback under api/ChatMsgFeedback to IChatMsgFeedbackServices, wrapping
 * each service result as Data or Success without checking it for null. Every action needs an
 * authenticated caller, and create also carries the anonymous-token marker. The get action is
 * narrowed to the caller's tenant and e-mail, and getAll is limited to super admins.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>Feedback on chat answers; the anonymous conversation may leave some too.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class ChatMsgFeedbackController : ControllerBase
    {
        private readonly IChatMsgFeedbackServices _chatMsgFeedbackServices;

        public ChatMsgFeedbackController(IChatMsgFeedbackServices chatMsgFeedbackServices)
        {
            _chatMsgFeedbackServices = chatMsgFeedbackServices;
        }

        /// <summary>
        /// Only this action carries the anonymous-token marker, so the anonymous conversation can
        /// submit feedback but not update, read or delete it.
        /// </summary>
        [AllowAnonymousToken]
        [HttpPost("create")]
        public async Task<IActionResult> Create(ChatMsgFeedback feedback) => Ok(new { Data = await _chatMsgFeedbackServices.Create(feedback) });

        [HttpPost("update")]
        public async Task<IActionResult> Update(ChatMsgFeedback feedback) => Ok(new { Data = await _chatMsgFeedbackServices.Update(feedback) });

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid messageFeedbackId) => Ok(new { Data = await _chatMsgFeedbackServices.GetById(messageFeedbackId) });

        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid messageFeedbackId) => Ok(new { Success = await _chatMsgFeedbackServices.Delete(messageFeedbackId) });

        /// <summary>
        /// Tenant and e-mail are taken from User rather than from the query string, so the request
        /// itself cannot choose whose feedback is listed.
        /// </summary>
        [HttpGet("get")]
        public async Task<IActionResult> Get() => Ok(new { Data = await _chatMsgFeedbackServices.Get(User.TenantId(), User.Email()) });

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpGet("getAll")]
        public async Task<IActionResult> GetAll() => Ok(new { Data = await _chatMsgFeedbackServices.GetAll() });
    }
}
