/*
 * Provides create, read, update, list and delete for partial prompts under api/PartialPrompt
 * through IPartialPromptServices, open to any authenticated caller. Every action except delete
 * sends its result through Data, so a null from the service is answered with 404 instead of Ok
 * with null.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>The Chat reads these answers with ToString(): no null data (404 instead) and bools as strings.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class PartialPromptController : ControllerBase
    {
        private readonly IPartialPromptServices _partialPromptServices;

        public PartialPromptController(IPartialPromptServices partialPromptServices)
        {
            _partialPromptServices = partialPromptServices;
        }

        [HttpPost("create")]
        public async Task<IActionResult> Create(PartialPrompt partialPrompt) => Data(await _partialPromptServices.Create(partialPrompt));

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid partialPromptId) => Data(await _partialPromptServices.GetById(partialPromptId));

        [HttpPost("update")]
        public async Task<IActionResult> Update(PartialPrompt partialPrompt) => Data(await _partialPromptServices.Update(partialPrompt));

        /// <summary>
        /// GetAll is called with no tenant or caller argument, unlike the tenant-scoped getAll in
        /// PromptEngineeringController.
        /// </summary>
        [HttpGet("getAll")]
        public async Task<IActionResult> GetAll() => Data(await _partialPromptServices.GetAll());

        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid partialPromptId) =>
            Ok(new { Success = (await _partialPromptServices.Delete(partialPromptId)).ToString().ToLower() });

        /// <summary>
        /// Only null gives 404 with no body; anything else, an empty list included, is Ok with Data
        /// set to it.
        /// </summary>
        private IActionResult Data(object data) => data == null ? NotFound() : Ok(new { Data = data });
    }
}
