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
    public class BotController : ControllerBase
    {
        private readonly IBotServices _botServices;

        public BotController(IBotServices botServices)
        {
            _botServices = botServices;
        }

        /// <summary>The bot goes into the caller's tenant, with the caller as its author.</summary>
        [Authorize(Roles = "Create Bots")]
        [HttpPost("create")]
        public async Task<IActionResult> Create(ContactBot bot)
        {
            // The tenant always comes from the caller's token, whatever the body sends.
            bot.TenantId = User.TenantId();
            // TenantName is taken from the token only when the body leaves it null.
            bot.TenantName ??= User.FindFirst(CallerClaims.TenantName)?.Value;
            // Country and AccountCode are always overwritten, and become null when the token lacks
            // the claim.
            bot.Country = User.FindFirst(CallerClaims.Country)?.Value;
            bot.AccountCode = User.FindFirst(CallerClaims.AccountCode)?.Value;
            bot.Author = User.Email();
            // Any exception from Create becomes a 400 whose body holds only the exception message.
            try { return Ok(new { Bot = await _botServices.Create(bot) }); }
            catch (Exception ex) { return BadRequest(new { Message = ex.Message }); }
        }

        /// <summary>Also read by the anonymous conversation page before it has a token: then only a bot that allows anonymous use.</summary>
        [AllowAnonymous]
        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid botId)
        {
            // A caller with no token, or with an anonymous conversation token, passes only if the
            // bot allows anonymous connection. This check runs before the lookup, so such a caller
            // gets 401 rather than 404 when the answer is false.
            if (!User.IsPerson() && !await _botServices.AllowAnonymousConection(botId))
                return Unauthorized();

            var bot = await _botServices.GetById(botId);
            return bot == null ? NotFound() : Ok(new { Bot = bot });
        }

        [AllowAnonymous]
        [HttpGet("GetEmbeddedAnonymousById")]
        public async Task<IActionResult> GetEmbeddedAnonymousById(Guid botId)
        {
            var bot = await _botServices.GetEmbeddedAnonymousById(botId);
            return bot == null ? NotFound() : Ok(new { Bot = bot });
        }

        [AllowAnonymous]
        [HttpGet("allowAnonymous")]
        public async Task<IActionResult> AllowAnonymous(Guid botId) => Ok(new { Success = await _botServices.AllowAnonymousConection(botId) });

        [HttpGet("getUserBots")]
        public async Task<IActionResult> GetUserBots() => Ok(new { Bots = await _botServices.GetByUser(User.TenantId(), User.Email()) });

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpGet("getAll")]
        public async Task<IActionResult> GetAll() => Ok(new { Bots = await _botServices.GetAlls() });

        [Authorize(Roles = "Create Bots,Update Bots")]
        [HttpPost("update")]
        public async Task<IActionResult> Update(ContactBot bot)
        {
            var stored = await _botServices.GetById(bot.Id);
            if (stored == null)
                return NotFound();
            if (!User.MayUseTenant(stored.TenantId))
                return Forbid();

            // Tenant and author are copied from the stored bot, so an update can neither move a
            // bot to another tenant nor change its author.
            bot.TenantId = stored.TenantId;
            bot.Author = stored.Author;
            return Ok(new { Bot = await _botServices.Update(bot) });
        }

        /// <summary>Only the bot's supplementary instructions (AppendPrompt) change.</summary>
        [Authorize(Roles = "Create Bots,Update Bots,Supplementary Instructions")]
        [HttpPost("UpdateSupplementaryInstructions")]
        public async Task<IActionResult> UpdateSupplementaryInstructions(ContactBot bot)
        {
            var stored = await _botServices.GetById(bot.Id);
            if (stored == null)
                return NotFound();
            if (!User.MayUseTenant(stored.TenantId))
                return Forbid();

            // AppendPrompt is the only field of the body that reaches the stored bot; everything
            // else in the request is ignored.
            stored.AppendPrompt = bot.AppendPrompt;
            return Ok(new { Bot = await _botServices.Update(stored) });
        }

        [Authorize(Roles = "Create Bots")]
        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid botId)
        {
            var stored = await _botServices.GetById(botId);
            // When the bot is missing, the tenant check is skipped and Delete's own result is
            // returned.
            if (stored != null && !User.MayUseTenant(stored.TenantId))
                return Forbid();

            return Ok(new { Success = await _botServices.Delete(botId) });
        }
    }
}
