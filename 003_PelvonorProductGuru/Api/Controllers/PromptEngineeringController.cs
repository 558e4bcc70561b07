/*
 * Manages prompt engineering records under api/PromptEngineering through
 * IPromptEngineeringServices for any authenticated caller. Create, getById, update and getAll send
 * their result through Data, which turns null into 404. getAll is scoped to the caller's tenant,
 * and delete reports its result as a lower-case string.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>The Chat reads these answers with ToString(): no null data (404 instead) and bools as strings.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class PromptEngineeringController : ControllerBase
    {
        private readonly IPromptEngineeringServices _promptEngineeringServices;

        public PromptEngineeringController(IPromptEngineeringServices promptEngineeringServices)
        {
            _promptEngineeringServices = promptEngineeringServices;
        }

        [HttpPost("create")]
        public async Task<IActionResult> Create(PromptEngineering promptEngineering) => Data(await _promptEngineeringServices.Create(promptEngineering));

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid promptEngineeringId) => Data(await _promptEngineeringServices.GetById(promptEngineeringId));

        [HttpPost("update")]
        public async Task<IActionResult> Update(PromptEngineering promptEngineering) => Data(await _promptEngineeringServices.Update(promptEngineering));

        /// <summary>
        /// The tenant comes from the caller, not the query, so the request cannot point the listing
        /// at another tenant.
        /// </summary>
        [HttpGet("getAll")]
        public async Task<IActionResult> GetAll() => Data(await _promptEngineeringServices.GetAll(User.TenantId()));

        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid promptEngineeringId) =>
            Ok(new { Success = (await _promptEngineeringServices.Delete(promptEngineeringId)).ToString().ToLower() });

        /// <summary>
        /// Only null becomes 404; an empty list is still Ok with Data set to it.
        /// </summary>
        private IActionResult Data(object data) => data == null ? NotFound() : Ok(new { Data = data });
    }
}
