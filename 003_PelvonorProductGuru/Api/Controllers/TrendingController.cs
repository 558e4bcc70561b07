/*
 * Returns up to ten of a bot's most asked prompts under api/Trending. The bot is first looked up
 * by id to get its name. The prompt records fetched by that name are then filtered back to the
 * same bot id, grouped by trimmed prompt text and ranked by count.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Application;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>A bot's most asked prompts, from the prompt records the "guru-prompt-analysis" queue stores.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class TrendingController : ControllerBase
    {
        private readonly IPromptDataServices _promptDataServices;
        private readonly IBotServices _botServices;

        public TrendingController(IPromptDataServices promptDataServices, IBotServices botServices)
        {
            _promptDataServices = promptDataServices;
            _botServices = botServices;
        }

        /// <summary>Most frequent first; 404 when the bot has none (the Chat then shows its placeholder).</summary>
        [HttpGet("getbottrending")]
        public async Task<IActionResult> GetBotTrending(Guid contactBotId)
        {
            var bot = await _botServices.GetById(contactBotId);
            if (bot == null)
                return NotFound();

            // Filtering on ContactBotId as well as name drops records of another bot with the same
            // name, and blank prompts are dropped before Trim is called. For example, "Hi", " Hi "
            // and "Price" give the groups Hi (2) and Price (1). Ties keep the order in which the
            // groups first appear, because OrderByDescending is stable.
            var trending = (await _promptDataServices.GetAll(bot.Name))
                .Where(x => x.ContactBotId == contactBotId && !string.IsNullOrWhiteSpace(x.Prompt))
                .GroupBy(x => x.Prompt.Trim())
                .OrderByDescending(x => x.Count())
                .Take(10)
                .Select(x => x.Key)
                .ToList();

            return trending.Count == 0 ? NotFound() : Ok(new { Response = trending });
        }
    }
}
