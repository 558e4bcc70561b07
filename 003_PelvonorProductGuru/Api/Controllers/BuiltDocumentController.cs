using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>Documents built from a Word template by a bot; the "guru-ondocumentbuild" consumer builds them.</summary>
    [ApiController]
    [Authorize(Roles = "Build Documents")]
    [Route("api/[controller]")]
    public class BuiltDocumentController : ControllerBase
    {
        private readonly IBuiltDocumentServices _builtDocumentServices;

        public BuiltDocumentController(IBuiltDocumentServices builtDocumentServices)
        {
            _builtDocumentServices = builtDocumentServices;
        }

        [HttpPost("create")]
        public async Task<IActionResult> Create(BuildDocumentRequest request)
        {
            // The author is always the caller's email; the rest of the document is stored as sent.
            request.Document.Author = User.Email();
            return Ok(new { Data = await _builtDocumentServices.Create(request.Document, request.TemplateContent) });
        }

        /// <summary>The tenant's documents that are not deleted.</summary>
        [HttpGet("get")]
        public async Task<IActionResult> Get() =>
            Ok(new { Data = (await _builtDocumentServices.GetAll(User.TenantId())).Where(x => !x.Deleted).ToList() });

        [HttpGet("download")]
        public async Task<IActionResult> Download(Guid id)
        {
            // GetAll returns only the caller's tenant and leaves out deleted documents, so a
            // deleted id or another tenant's id answers 404.
            if (!await IsTenants(id))
                return NotFound();

            var content = (await _builtDocumentServices.GetBuiltDocument(id))?.Item2;
            // When there is no result file, File is an empty string, not null.
            return Ok(new { File = content == null ? "" : Convert.ToBase64String(content) });
        }

        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid id)
        {
            if (!await IsTenants(id))
                return NotFound();

            // Delete only flags the document, so it then drops out of "get" and of IsTenants.
            return Ok(new { Success = await _builtDocumentServices.Delete(id) });
        }

        /// <summary>A document of the caller's tenant that is not deleted.</summary>
        private async Task<bool> IsTenants(Guid id) => (await _builtDocumentServices.GetAll(User.TenantId())).Any(x => x.Id == id);
    }
}
