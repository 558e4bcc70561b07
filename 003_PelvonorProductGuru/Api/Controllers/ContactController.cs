using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class ContactController : ControllerBase
    {
        private readonly IContactServices _contactServices;

        public ContactController(IContactServices contactServices)
        {
            _contactServices = contactServices;
        }

        /// <summary>The caller's contact groups in the caller's tenant (a user's id is its e-mail's ToGuid, as UserServices.Create sets it).</summary>
        [HttpGet("getContactListGroup")]
        public async Task<IActionResult> GetContactListGroup() =>
            Ok(new { Data = await _contactServices.GetContactListGroup(User.TenantId(), User.Email().ToGuid()) });
    }
}
