using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>Saved chat messages.</summary>
    [ApiController]
    [Authorize(Roles = "Save Response,Share Response")]
    [Route("api/[controller]")]
    public class ChatMsgBookmarkController : ControllerBase
    {
        private readonly IChatMsgServices _chatMsgServices;

        public ChatMsgBookmarkController(IChatMsgServices chatMsgServices)
        {
            _chatMsgServices = chatMsgServices;
        }

        /// <summary>
        /// The class lets either role in, but creating needs "Save Response" specifically.
        /// </summary>
        [Authorize(Roles = "Save Response")]
        [HttpPost("create")]
        public async Task<IActionResult> Create(ChatMsgBookmark message) => Ok(new { Data = await _chatMsgServices.Create(message) });

        [HttpGet("get")]
        public async Task<IActionResult> Get() => Ok(new { Data = await _chatMsgServices.Get(User.TenantId(), User.Email()) });

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid savedMessageId) => await IsOthers(savedMessageId) ? Forbid() :
            Ok(new { Data = await _chatMsgServices.GetById(savedMessageId) });

        [HttpPost("update")]
        public async Task<IActionResult> Update(ChatMsgBookmark message) => await IsOthers(message.Id) ? Forbid() :
            Ok(new { Data = await _chatMsgServices.Update(message) });

        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid savedMessageId) => await IsOthers(savedMessageId) ? Forbid() :
            Ok(new { Success = await _chatMsgServices.Delete(savedMessageId) });

        /// <summary>A saved message of another user (false when there is none).</summary>
        private async Task<bool> IsOthers(Guid savedMessageId) =>
            await _chatMsgServices.GetById(savedMessageId) is { } stored && stored.UserEmail != User.Email();
    }
}
