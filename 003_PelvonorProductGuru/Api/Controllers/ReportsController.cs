/*
 * Lets super admins trigger usage reports and read raw prompt data under api/Reports. The three
 * report actions await IGeneralReportsService and then return Success true, so the response
 * arrives once the service call finishes and carries no report content. getPromptData returns the
 * records from IPromptDataServices directly.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Application.Reports;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>Usage reports, sent by e-mail; and the prompt data they are made from.</summary>
    [ApiController]
    [Authorize(Roles = CallerClaims.SuperAdmin)]
    [Route("api/[controller]")]
    public class ReportsController : ControllerBase
    {
        private readonly IGeneralReportsService _generalReportsService;
        private readonly IPromptDataServices _promptDataServices;

        public ReportsController(IGeneralReportsService generalReportsService, IPromptDataServices promptDataServices)
        {
            _generalReportsService = generalReportsService;
            _promptDataServices = promptDataServices;
        }

        /// <summary>The prompt data report of a bot (all bots when botName is empty), mailed to the caller.</summary>
        [HttpGet("promptData")]
        public async Task<IActionResult> PromptData(string botName = "")
        {
            // Success is always true once this await returns; an exception from the service
            // propagates instead of turning into false.
            await _generalReportsService.GeneratePromptDataGeneralReport(User.Email(), botName);
            return Ok(new { Success = true });
        }

        [HttpGet("feedback")]
        public async Task<IActionResult> Feedback()
        {
            // Unlike promptData, the feedback and champHub reports take no caller or bot argument.
            await _generalReportsService.GenerateFeedbackGeneralReport();
            return Ok(new { Success = true });
        }

        [HttpGet("champHub")]
        public async Task<IActionResult> ChampHub()
        {
            await _generalReportsService.GenerateSpecificChampHubReport();
            return Ok(new { Success = true });
        }

        /// <summary>
        /// botName gets the same empty default as in promptData and reaches GetAll unchanged;
        /// TrendingController calls this same GetAll with a bot's name.
        /// </summary>
        [HttpGet("getPromptData")]
        public async Task<IActionResult> GetPromptData(string botName = "") => Ok(new { Data = await _promptDataServices.GetAll(botName) });
    }
}
