/*
 * Creates, reads, updates and deletes tenant notifications under api/Notification for callers with
 * the Notifications role, via INotificationServices. Create stamps the notification with the
 * caller's tenant, tenant name, country, account code and e-mail before passing it and its content
 * to the service. Reads go through Data, so a null result becomes 404. Paging returns the row
 * count beside the rows, and content comes back as Base64.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>The Chat reads these answers with ToString(): no null data (404 instead) and bools as strings; "Bot" is the key it reads.</summary>
    [ApiController]
    [Authorize(Roles = "Notifications")]
    [Route("api/[controller]")]
    public class NotificationController : ControllerBase
    {
        private readonly INotificationServices _notificationServices;

        public NotificationController(INotificationServices notificationServices)
        {
            _notificationServices = notificationServices;
        }

        [HttpPost("create")]
        public async Task<IActionResult> Create(NotificationCreateRequest request)
        {
            // Claim values replace whatever the posted notification held for these fields, and a
            // missing claim sets null.
            var notification = request.Notification;
            notification.TenantId = User.TenantId();
            notification.TenantName = User.FindFirst(CallerClaims.TenantName)?.Value;
            notification.Country = User.FindFirst(CallerClaims.Country)?.Value;
            notification.AccountCode = User.FindFirst(CallerClaims.AccountCode)?.Value;
            notification.Author = User.Email();
            var created = await _notificationServices.Create(notification, request.Content);
            // A null Create result is reported as 404, while a created notification goes out under
            // the key Bot rather than Data.
            return created == null ? NotFound() : Ok(new { Bot = created });
        }

        [HttpGet("getById")]
        public async Task<IActionResult> GetById(Guid notificationId) => Data(await _notificationServices.GetById(notificationId));

        [HttpGet("get")]
        public async Task<IActionResult> Get() => Data(await _notificationServices.GetByTenant(User.TenantId()));

        [HttpGet("getByType")]
        public async Task<IActionResult> GetByType(NotificationType type) => Data(await _notificationServices.GetType(User.TenantId(), type));

        [HttpPost("update")]
        public async Task<IActionResult> Update(Notification notification)
        {
            var updated = await _notificationServices.Update(notification);
            return updated == null ? NotFound() : Ok(new { Bot = updated });
        }

        /// <summary>
        /// Success is true only when Delete returned a non-null result, formatted so that true
        /// becomes "true".
        /// </summary>
        [HttpGet("delete")]
        public async Task<IActionResult> Delete(Guid notificationId) =>
            Ok(new { Success = (await _notificationServices.Delete(notificationId, User.Email()) != null).ToString().ToLower() });

        [HttpGet("getPaginated")]
        public async Task<IActionResult> GetPaginated([FromQuery] TablePaginationState state)
        {
            // The tenant is forced from the caller, overriding any TenantId bound from the query
            // string.
            state.TenantId = User.TenantId();
            var page = await _notificationServices.GetPaginated(state);
            // The tuple is split: Item2 goes out as Data and Item1 as Count.
            return Ok(new { Data = page.Item2, Count = page.Item1 });
        }

        [HttpGet("DownloadContent")]
        public async Task<IActionResult> DownloadContent(Guid notificationId)
        {
            var content = (await _notificationServices.GetContent(notificationId))?.Item2;
            // Missing content or an unknown notification gives an empty File string rather than
            // 404.
            return Ok(new { File = content == null ? "" : Convert.ToBase64String(content) });
        }

        private IActionResult Data(object data) => data == null ? NotFound() : Ok(new { Data = data });
    }
}
