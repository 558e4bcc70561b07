/*
 * Contract for notifications: create one with optional content, update, delete, fetch, list by
 * tenant or by type, and page through them.
 */
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application;

public interface INotificationServices
{
    Task<Notification> Create(Notification notification, string? content = null);
    Task<Notification> Update(Notification notification);
    Task<Notification> Delete(Guid notificationId, string author);
    Task<Notification> GetById(Guid notificationId);
    /// <summary>
    /// Given an id, it returns the record with its bytes. The overload below takes a loaded record
    /// and returns only the bytes.
    /// </summary>
    Task<Tuple<Notification, byte[]>> GetContent(Guid notificationId);
    Task<byte[]> GetContent(Notification notification);
    Task<List<Notification>> GetType(Guid tenantId, NotificationType notificationType);
    Task<List<Notification>> GetByTenant(Guid tenantId);
    /// <summary>
    /// Returns the total count together with the page of notifications.
    /// </summary>
    Task<Tuple<int, List<Notification>>> GetPaginated(Domain.APIModels.TablePaginationState state);
}
