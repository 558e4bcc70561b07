using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class UserController : ControllerBase
    {
        private readonly IUserServices _userServices;
        private readonly ITenantACLServices _tenantAclServices;
        private readonly ITenantServices _tenantServices;

        public UserController(IUserServices userServices, ITenantACLServices tenantAclServices, ITenantServices tenantServices)
        {
            _userServices = userServices;
            _tenantAclServices = tenantAclServices;
            _tenantServices = tenantServices;
        }

        [Authorize(Roles = "Create Users")]
        [HttpPost("create")]
        public async Task<IActionResult> Create(User user)
        {
            // The target tenant is the body's CurrentTenantId, checked against the caller before
            // the user is created.
            if (!User.MayUseTenant(user.CurrentTenantId))
                return Forbid();
            user.Author = User.Email();
            return Ok(new { User = await _userServices.Create(user) });
        }

        [Authorize(Roles = "Create Users")]
        [HttpPost("update")]
        public async Task<IActionResult> Update(User user)
        {
            return Ok(new { User = await _userServices.Update(user) });
        }

        [HttpGet("GetByTenant")]
        public async Task<IActionResult> GetByTenant() => Ok(new { Users = await _userServices.GetByTenant(User.TenantId()) });

        [HttpGet("get")]
        public async Task<IActionResult> Get()
        {
            var user = await _userServices.GetByEmail(User.Email());
            return user == null ? NotFound() : Ok(new { Data = user });
        }

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid userId)
        {
            var user = await _userServices.GetById(userId);
            return user == null ? NotFound() : Ok(new { Data = user });
        }

        /// <summary>The page's rows are the tenant's TenantACL (they share the User fields the table shows).</summary>
        [Authorize(Roles = "List Users,Create Users")]
        [HttpGet("getPaginated")]
        public async Task<IActionResult> GetPaginated([FromQuery] TablePaginationState state)
        {
            // TenantId is overwritten from the token, so the query string cannot pick another
            // tenant.
            state.TenantId = User.TenantId();
            var page = await _userServices.GetPaginated(state);
            return Ok(new { Data = page.Item2, Count = page.Item1 });
        }

        [Authorize(Roles = "Create Users")]
        [HttpGet("Delete")]
        public async Task<IActionResult> Delete(string userEmail, Guid tenantId)
        {
            if (!User.MayUseTenant(tenantId))
                return Forbid();
            return Ok(new { Data = await _userServices.Delete(userEmail, tenantId) });
        }

        /// <summary>The tenant's deletion (the Chat's TenantApiServices.Delete sends it here).</summary>
        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpDelete("delete")]
        public async Task<IActionResult> DeleteTenant(Guid tenantId) =>
            Ok(new { Success = (await _tenantServices.Delete(tenantId)).ToString().ToLower() });

        /// <summary>Claims the edit modal no longer sends are the ones taken away.</summary>
        [Authorize(Roles = "Create Users")]
        [HttpPost("UpdateClaims")]
        public async Task<IActionResult> UpdateClaims(UpdateUserRequest request)
        {
            if (!User.MayUseTenant(request.TenantId))
                return Forbid();
            // RemovedClaims from the request wins. Otherwise the stored claims minus the sent ones
            // are removed: stored [A, B, C] with sent [A, C] gives [B]. A null sent list counts as
            // empty, so every stored claim goes. With no ACL, removedClaims is null.
            var removedClaims = request.RemovedClaims ?? (await _tenantAclServices.GetByUserAndTenant(request.User.Email, request.TenantId))
                .FirstOrDefault()?.Claims?.Except(request.User.Claims ?? new List<string>()).ToList();
            return Ok(new { User = await _userServices.EditClaims(request.TenantId, request.User, removedClaims) });
        }

        [HttpPost("ChangeTenant")]
        public async Task<IActionResult> ChangeTenant([FromBody] Guid tenantId) =>
            Ok(new { User = await _userServices.ChangeTenant(User.Email(), tenantId) });

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpPost("changeTenantFor")]
        public async Task<IActionResult> ChangeTenantFor(ChangeTenantRequest request) =>
            Ok(new { User = await _userServices.ChangeTenant(request.Email, request.TenantId) });
    }
}
