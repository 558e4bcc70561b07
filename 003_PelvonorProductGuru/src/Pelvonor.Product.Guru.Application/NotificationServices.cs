/*
 * Stores notifications in a Cosmos repository partitioned by id, with optional content kept as a
 * blob at notifications/content/{tenant}/{id}.txt. Create decodes base64 content and uploads it
 * before inserting the record. GetContent reads the blob back only when HasTemplateHtml is set.
 * Reads filter out records flagged Deleted, which is how Delete removes them. GetPaginated
 * combines a LinqKit predicate, an ORDER BY fragment checked against Notification's properties,
 * and a second count query over the same predicate.
 */
using LinqKit;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using System.Reflection;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;

namespace Pelvonor.Product.Guru.Application
{
    public class NotificationServices : INotificationServices
    {
        private readonly ICosmosDbService<Notification> _notificationRepository;
        private readonly IConfiguration _configuration;
        private readonly IBlobService _blobService;

        public NotificationServices(ICosmosDbService<Notification> notificationRepository, IConfiguration configuration, IBlobService blobService)
        {
            _notificationRepository = notificationRepository;
            _configuration = configuration;
            _blobService = blobService;
        }

        public async Task<Notification> Create(Notification notification, string content = null)
        {
            // Id and TenantId must be set before the upload, because GetNotificationContentPath
            // builds the blob name from them.
            notification.Id = Guid.NewGuid();
            notification.PartitionKey = notification.Id.ToString();
            notification.CreatedAt = DateTime.UtcNow;
            notification.ChangedAt = DateTime.UtcNow;

            // Content is uploaded whatever HasTemplateHtml holds, but GetContent reads it back
            // only when that flag is true.
            if (!string.IsNullOrEmpty(content))
            {
                var file = Convert.FromBase64String(content);
                await _blobService.Upload(_configuration["Blob:Container"], GetNotificationContentPath(notification), file);
            }
            ItemResponse<Notification> response = await _notificationRepository.CreateItemAsync(notification);
            return response.Resource;
        }

        public async Task<Notification> Update(Notification notification)
        {
            notification.ChangedAt = DateTime.UtcNow;
            var result = await this._notificationRepository.UpsertItemAsync(notification);
            return result;
        }

        /// <summary>
        /// Soft delete: the record stays, flagged Deleted and stamped with the author, and later
        /// tenant queries skip it.
        /// </summary>
        public async Task<Notification> Delete(Guid notificationId, string author)
        {
            Notification notification = await GetById(notificationId);
            notification.Deleted = true;
            notification.LastModifiedAuthor = author;
            var notificationDeleted = await Update(notification);
            return notificationDeleted;
        }

        public async Task<Notification> GetById(Guid notificationId)
        {
            var notification = await this._notificationRepository.GetItemAsync(notificationId, notificationId.ToString());
            return notification;
        }

        /// <summary>
        /// Without a template the notification is returned paired with null bytes, and no blob read
        /// happens.
        /// </summary>
        public async Task<Tuple<Notification, byte[]>> GetContent(Guid notificationId)
        {
            var notification = await GetById(notificationId);
            if (!notification.HasTemplateHtml) return new Tuple<Notification, byte[]>(notification, null);

            var content = await GetContent(notification);

            return Tuple.Create(notification, content);
        }
        public async Task<byte[]> GetContent(Notification notification)
        {
            if (!notification.HasTemplateHtml) return null;

            return await _blobService.GetBytes(_configuration["Blob:Container"], GetNotificationContentPath(notification));

        }

        public async Task<List<Notification>> GetByTenant(Guid tenantId)
        {
            return await this._notificationRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId);
        }

        /// <summary>
        /// Get, from database, the list of notifications with pagination
        /// </summary>
        /// <param name="state">Filter the data</param>
        public async Task<Tuple<int, List<Notification>>> GetPaginated(TablePaginationState state)
        {
            // A sort label is used only if it names a public instance property of Notification,
            // ignoring case; otherwise no ordering text is sent. The direction name loses "ending"
            // and is uppercased, so Descending becomes "DESC" and Ascending becomes "ASC".
            string orderBySql = string.IsNullOrEmpty(state.SortLabel) || !IsSortableProperty(state.SortLabel)
                ? ""
                : state.SortLabel + " " + state.SortDirection.ToString().Replace("ending", "").ToUpper();
            var where = CreatePredicatePaginated(state);

            // Page is zero-based: page 2 with page size 10 skips 20 items.
            var data = await _notificationRepository.GetItemsAsync(where,
                                    state.PageSize, state.Page * state.PageSize, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB.OrderType.Descending,
                                    null,
                                    sortLabel: orderBySql
             );
            // The total is counted with the same predicate, so it covers every matching item, not
            // just this page.
            return Tuple.Create(await _notificationRepository.CountItemsAsync(where), data.Items);
        }

        private static bool IsSortableProperty(string sortLabel)
        {
            return typeof(Notification)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Any(p => string.Equals(p.Name, sortLabel, StringComparison.OrdinalIgnoreCase));
        }

        private static ExpressionStarter<Notification> CreatePredicatePaginated(TablePaginationState state)
        {
            // The predicate starts as true, and each condition is added with And. Deleted,
            // disabled and other-tenant notifications are always excluded.
            var predicate = PredicateBuilder.New<Notification>(true);
            predicate = predicate.And(x => x.Deleted == false && x.Disabled == false && x.TenantId == state.TenantId);

            if (!string.IsNullOrEmpty(state.SearchText))
            {
                // The search text matches when it appears in any one of body, name, subject or
                // author.
                predicate = predicate.And(x => x.Body.Contains(state.SearchText) || x.Name.Contains(state.SearchText) || x.Subject.Contains(state.SearchText) || x.Author.Contains(state.SearchText));
            }

            return predicate;
        }

        public async Task<List<Notification>> GetType(Guid tenantId, NotificationType notificationType)
        {
            // Types are compared as integers on both sides.
            return await this._notificationRepository.GetItemsAsync(x => x.Deleted == false && x.TenantId == tenantId && (int)x.Type == (int)notificationType);
        }

        private string GetNotificationContentPath(Notification notification)
        {
            return $"notifications/content/{notification.TenantId}/{notification.Id}.txt";
        }
    }
}
