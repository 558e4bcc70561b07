/*
 * Declares async operations on notifications: create, read, update and delete, plus paginated
 * retrieval driven by a TablePaginationState and content download by notification id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;

using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface INotificationsApiServices
	{

		/// <summary>
		/// Content is optional and defaults to null, so a notification can be created without
		/// attached bytes.
		/// </summary>
		Task<Notification?> Create(Notification notification, byte[]? content = null);
		Task<Notification?> GetById(Guid notificationId);
		Task<List<Notification>?> Get();
		Task<Notification?> Update(Notification notification);
		Task<bool> Delete(Guid notificationId);
		Task<Tuple<int, List<Notification>?>> GetNotificationsPaginated(TablePaginationState state);
		Task<string> DownloadContent(Guid notificationId);
    }
}
