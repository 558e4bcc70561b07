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
    public class TenantAclController : ControllerBase
    {
        private readonly ITenantACLServices _tenantAclServices;
        private readonly IUserServices _userServices;

        public TenantAclController(ITenantACLServices tenantAclServices, IUserServices userServices)
        {
            _tenantAclServices = tenantAclServices;
            _userServices = userServices;
        }

        /// <summary>Grants a person claims in a tenant (super admins only: it is how a tenant gets its first members).</summary>
        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpPost("create")]
        public async Task<IActionResult> Create(TenantACL tenantAcl)
        {
            // An email with no user still creates the ACL, with UserId set to Guid.Empty.
            tenantAcl.UserId = (await _userServices.GetByEmail(tenantAcl.Email))?.Id ?? Guid.Empty;
            return Data(await _tenantAclServices.Create(tenantAcl));
        }

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpPost("update")]
        public async Task<IActionResult> Update(TenantACL tenantAcl)
        {
            var updated = await _tenantAclServices.Update(tenantAcl);
            // The updated ACL is returned under the key "Bot".
            return updated == null ? NotFound() : Ok(new { Bot = updated });
        }

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid tenantAclId) => Success(await _tenantAclServices.Delete(tenantAclId));

        [Authorize(Roles = "Create Users")]
        [HttpGet("deleteByUser")]
        public async Task<IActionResult> DeleteByUser(string email, Guid tenantId) => !User.MayUseTenant(tenantId) ? Forbid() :
            Success(await _tenantAclServices.Delete(email, tenantId));

        /// <summary>The caller's tenants (the tenant switcher).</summary>
        [HttpGet("Get")]
        public async Task<IActionResult> Get() => Data(await _tenantAclServices.GetByUserEmail(User.Email()));

        /// <summary>Everyone's access to the caller's tenant.</summary>
        [HttpGet("GetUserAll")]
        public async Task<IActionResult> GetUserAll() => Data(await _tenantAclServices.GetByTenantId(User.TenantId()));

        [HttpGet("GetClaims")]
        public async Task<IActionResult> GetClaims(string email) =>
            Data((await _tenantAclServices.GetByUserAndTenant(email, User.TenantId())).FirstOrDefault()?.Claims ?? new List<string>());

        [HttpGet("getbyTenantId")]
        public async Task<IActionResult> GetByTenantId(Guid tenantId) => !User.MayUseTenant(tenantId) ? Forbid() :
            Data(await _tenantAclServices.GetByTenantId(tenantId));

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid tenantAclId)
        {
            var tenantAcl = await _tenantAclServices.GetById(tenantAclId);
            // A missing ACL gives 404 through Data(null); one in another tenant gives 403.
            return tenantAcl != null && !User.MayUseTenant(tenantAcl.TenantId) ? Forbid() : Data(tenantAcl);
        }

        [HttpGet("getByUserAndTenant")]
        public async Task<IActionResult> GetByUserAndTenant(string email, Guid tenantId) => !User.MayUseTenant(tenantId) ? Forbid() :
            Data(await _tenantAclServices.GetByUserAndTenant(email, tenantId));

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpGet("getUserOnLimitDate")]
        public async Task<IActionResult> GetUserOnLimitDate(DateTime limitDate) => Data(await _tenantAclServices.GetUserOnLimitDate(limitDate));

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpGet("getWithoutLastLogin")]
        public async Task<IActionResult> GetWithoutLastLogin() => Data(await _tenantAclServices.GetWithoutLastLogin());

        [HttpGet("hasActiveTenants")]
        public async Task<IActionResult> HasActiveTenants(string email, Guid? tenantId) => Success(tenantId == null
            ? await _tenantAclServices.HasActiveTenants(email)
            : await _tenantAclServices.HasActiveTenants(email, tenantId.Value));

        private IActionResult Data(object data) => data == null ? NotFound() : Ok(new { Data = data });

        /// <summary>
        /// bool.ToString gives "True"/"False", so it is lowered to "true"/"false".
        /// </summary>
        private IActionResult Success(bool success) => Ok(new { Success = success.ToString().ToLower() });
    }
}
