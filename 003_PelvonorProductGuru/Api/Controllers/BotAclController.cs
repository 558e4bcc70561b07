/*
 * Exposes create, update, delete and lookup endpoints for bot access-control entries under
 * api/BotAcl, each a thin pass-through to IBotAclServices whose result is wrapped as Data or
 * Success. The class-level [Authorize] requires an authenticated caller for every action. The
 * write actions add a role check on top of that, while getById and getByBotId need authentication
 * alone.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class BotAclController : ControllerBase
    {
        private readonly IBotAclServices _botAclServices;

        public BotAclController(IBotAclServices botAclServices)
        {
            _botAclServices = botAclServices;
        }

        /// <summary>
        /// A comma-separated Roles list is an OR: a caller holding either Create Bots or Create
        /// Users passes.
        /// </summary>
        [Authorize(Roles = "Create Bots,Create Users")]
        [HttpPost("create")]
        public async Task<IActionResult> Create(BotACL botAcl) => Ok(new { Data = await _botAclServices.Create(botAcl) });

        [Authorize(Roles = "Create Bots,Create Users")]
        [HttpPost("update")]
        public async Task<IActionResult> Update(BotACL botAcl) => Ok(new { Data = await _botAclServices.Update(botAcl) });

        [Authorize(Roles = "Create Bots,Create Users")]
        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid botAclId) => Ok(new { Success = await _botAclServices.Delete(botAclId) });

        /// <summary>
        /// Removing a user's entries across a tenant is narrower than the single-entry actions:
        /// Create Bots alone is not enough here.
        /// </summary>
        [Authorize(Roles = "Create Users")]
        [HttpGet("deleteByUser")]
        public async Task<IActionResult> DeleteByUser(string userEmail, Guid tenantId) =>
            Ok(new { Success = await _botAclServices.Delete(userEmail, tenantId) });

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid botAclId)
        {
            var botAcl = await _botAclServices.GetById(botAclId);
            // Unlike the other actions, an unknown id gives 404 rather than Ok with null Data.
            return botAcl == null ? NotFound() : Ok(new { Data = botAcl });
        }

        [HttpGet("getByBotId")]
        public async Task<IActionResult> GetByBotId(Guid botId) => Ok(new { Data = await _botAclServices.GetByBotId(botId) });
    }
}
