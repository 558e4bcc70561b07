/*
 * Creates, updates and reads tenants under api/Tenant for super admins only, delegating to
 * ITenantServices. Every action returns through Data, so a null service result is 404 and anything
 * else is Ok with Data.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>Tenants are a super admin's matter (the Chat shows the tenant creation to super admins). Deletion: DELETE api/user/delete.</summary>
    [ApiController]
    [Authorize(Roles = CallerClaims.SuperAdmin)]
    [Route("api/[controller]")]
    public class TenantController : ControllerBase
    {
        private readonly ITenantServices _tenantServices;

        public TenantController(ITenantServices tenantServices)
        {
            _tenantServices = tenantServices;
        }

        [HttpPost("create")]
        public async Task<IActionResult> Create(Tenant tenant) => Data(await _tenantServices.Create(tenant));

        /// <summary>
        /// Update is bound to HTTP PUT, unlike the POST updates in the other controllers here, so a
        /// client must send PUT to reach it.
        /// </summary>
        [HttpPut("update")]
        public async Task<IActionResult> Update(Tenant tenant) => Data(await _tenantServices.Update(tenant));

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid tenantId) => Data(await _tenantServices.GetById(tenantId));

        [HttpGet("getAll")]
        public async Task<IActionResult> GetAll() => Data(await _tenantServices.GetAll());

        private IActionResult Data(object data) => data == null ? NotFound() : Ok(new { Data = data });
    }
}
