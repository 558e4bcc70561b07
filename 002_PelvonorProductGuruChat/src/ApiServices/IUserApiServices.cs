/*
 * Declares the user calls that UserApiServices implements: create and update, reading the current
 * user, listing by tenant, deleting by email and tenant, updating claims, switching tenant, paging
 * users with a total count, importing users from a file's bytes, and fetching an import layout
 * string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;

using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Forms;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
	public interface IUserApiServices
	{
		Task<User?> Create(User user);

		Task<User> Update(User user);

		Task<User> GetUser();

		Task<List<User>> GetByTenant();
        
		Task<bool> Delete(string userEmail, Guid tenantId);

        Task<User?> UpdateClaims(User user, Guid tenantId);

        Task<User?> ChangeTenant(Guid tenantId);

		Task<Tuple<int, List<User>>?> GetUsersPaginated(TablePaginationState state);
		
		Task<bool> ImportFromFile(IBrowserFile file, byte[] bytes);

		Task<string> DownloadImportLayout();
	}
}
