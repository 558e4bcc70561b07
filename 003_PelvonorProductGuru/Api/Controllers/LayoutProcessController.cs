/*
 * Handles Excel layout templates under api/LayoutProcess for callers with the Create Users role,
 * passing each action to ILayoutTemplateServices. Uploads are stamped with the caller's tenant,
 * country, account code, e-mail and a UTC time before they are stored. Downloads return file bytes
 * as a Base64 string, and get answers 404 for an unknown id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain.Layouts;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    [ApiController]
    [Authorize(Roles = "Create Users")]
    [Route("api/[controller]")]
    public class LayoutProcessController : ControllerBase
    {
        private readonly ILayoutTemplateServices _layoutTemplateServices;

        public LayoutProcessController(ILayoutTemplateServices layoutTemplateServices)
        {
            _layoutTemplateServices = layoutTemplateServices;
        }

        /// <summary>Stores the users' Excel layout in the caller's tenant; the "guru-onlayout-upload" consumer imports it.</summary>
        [HttpPost("UploadLayout")]
        public async Task<IActionResult> UploadLayout(LayoutUploadRequest request)
        {
            // These values overwrite whatever the request carried, so the stored tenant and author
            // follow the caller, not the body; a missing Country or AccountCode claim leaves null.
            var layout = request.Layout;
            layout.TenantId = User.TenantId();
            layout.Country = User.FindFirst(CallerClaims.Country)?.Value;
            layout.AccountCode = User.FindFirst(CallerClaims.AccountCode)?.Value;
            layout.Author = User.Email();
            layout.UploadDate = DateTime.UtcNow;
            // Success reports only whether Create returned a non-null result; the layout record
            // and its content bytes go to the service as separate arguments.
            return Ok(new { Success = await _layoutTemplateServices.Create(layout, request.Content) != null });
        }

        [HttpGet("DownloadUserLayout")]
        public async Task<IActionResult> DownloadUserLayout() => Ok(new { File = Base64(await _layoutTemplateServices.GetUserLayout()) });

        [HttpGet("get")]
        public async Task<IActionResult> Get(Guid id)
        {
            var layout = await _layoutTemplateServices.Get(id);
            return layout == null ? NotFound() : Ok(new { Data = layout });
        }

        [HttpGet("getByTenant")]
        public async Task<IActionResult> GetByTenant() => Ok(new { Data = await _layoutTemplateServices.GetByTenant(User.TenantId()) });

        /// <summary>
        /// The ?. turns a null result from GetFile into null bytes, which Base64 maps to an empty
        /// string instead of a 404.
        /// </summary>
        [HttpGet("download")]
        public async Task<IActionResult> Download(Guid id) => Ok(new { File = Base64((await _layoutTemplateServices.GetFile(id))?.Item2) });

        [HttpPost("update")]
        public async Task<IActionResult> Update(LayoutProcess layout) => Ok(new { Data = await _layoutTemplateServices.Update(layout) });

        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid id) => Ok(new { Success = await _layoutTemplateServices.Delete(id, User.Email()) });

        private static string Base64(byte[] content) => content == null ? "" : Convert.ToBase64String(content);
    }
}
