/*
 * Wraps the user endpoints over the injected IApiPetitionHandler. Each method sends one GET or
 * POST and treats a null or empty response string as failure. On failure it returns null or false,
 * or (0, empty list) for paging. Otherwise it parses the JSON and deserializes one root property,
 * whose name varies by endpoint: "User", "Users", "Data", "Count", "Success" or "File". If that
 * property is absent, GetProperty throws KeyNotFoundException instead of returning a failure
 * value.
 */
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Forms;
using LORVELOR.Guru.Framework.Base.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;
using Pelvonor.Product.Guru.Domain.Layouts;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.ApiServices
{
    public class UserApiServices : IUserApiServices
    {
        IApiPetitionHandler _apiPetitionHandler;

        public UserApiServices(IApiPetitionHandler apiPetitionHandler)
        {
            _apiPetitionHandler = apiPetitionHandler;
        }

        public async Task<User> Create(User user)
        {
            var response = await _apiPetitionHandler.PostAsync("user/create", user);

            if (string.IsNullOrEmpty(response))
                return null;

            // The using declaration disposes the parsed document when the method ends, which is
            // safe here because Deserialize has already built a new User object from the element.
            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<User>(jsonDocument.RootElement.GetProperty("User"));
        }

        public async Task<User> Update(User user)
        {
            var response = await _apiPetitionHandler.PostAsync("user/update", user);

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<User>(jsonDocument.RootElement.GetProperty("User"));
        }

        public async Task<List<User>> GetByTenant()
        {
            var response = await _apiPetitionHandler.GetAsync("user/GetByTenant");

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            // This endpoint's list sits under "Users", not under the "Data" name that GetUser and
            // GetUsersPaginated read.
            return JsonSerializer.Deserialize<List<User>>(jsonDocument.RootElement.GetProperty("Users"));
        }

        public async Task<User> GetUser()
        {
            var response = await _apiPetitionHandler.GetAsync("user/get");

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            // The current user comes from "Data" here, while Create, Update, UpdateClaims and
            // ChangeTenant read "User".
            return JsonSerializer.Deserialize<User>(jsonDocument.RootElement.GetProperty("Data"));
        }

        public async Task<Tuple<int, List<User>>> GetUsersPaginated(TablePaginationState state)
        {
            // The pagination state goes in as the queryParams argument, not as a body.
            var response = await _apiPetitionHandler.GetAsync("user/getPaginated", state);

            // An empty response yields a zero count and an empty list rather than null, so callers
            // can read both tuple items without a null check.
            if (string.IsNullOrEmpty(response))
                return Tuple.Create<int, List<User>>(0, new List<User>());

            using var jsonDocument = JsonDocument.Parse(response);

            var users = JsonSerializer.Deserialize<List<User>>(jsonDocument.RootElement.GetProperty("Data"));
            var count = JsonSerializer.Deserialize<int>(jsonDocument.RootElement.GetProperty("Count"));

            // The count comes first: a response with Count 42 and a page of 10 users gives (42,
            // list of 10), so the count is the total, not the page size.
            return Tuple.Create(count, users);
        }

        public async Task<bool> Delete(string userEmail, Guid tenantId)
        {
            // Deletion is sent as a GET, with the email and tenant carried in an anonymous object
            // as query parameters.
            var response = await _apiPetitionHandler.GetAsync("user/Delete", new
            {
                userEmail = userEmail,
                tenantId = tenantId,
            });

            if (string.IsNullOrEmpty(response))
                return false;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<bool>(jsonDocument.RootElement.GetProperty("Data"));
        }

        public async Task<User> UpdateClaims(User user, Guid tenantId)
        {
            // The user and the tenant Guid are wrapped together as one anonymous body object, so
            // the request carries both under the property names user and tenantId.
            var response = await _apiPetitionHandler.PostAsync("user/UpdateClaims", new
            {
                user = user,
                tenantId = tenantId
            });

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<User>(jsonDocument.RootElement.GetProperty("User"));
        }

        public async Task<User?> ChangeTenant(Guid tenantId)
        {
            // The bare Guid is posted as the whole body, not wrapped in an object.
            var response = (await _apiPetitionHandler.PostAsync("user/ChangeTenant", tenantId));

            if (string.IsNullOrEmpty(response))
                return null;
            using var jsonDocument = JsonDocument.Parse(response);
            return JsonSerializer.Deserialize<User>(jsonDocument.RootElement.GetProperty("User"));
        }

        public async Task<bool> ImportFromFile(IBrowserFile file, byte[] bytes)
        {
            // The layout metadata comes from the browser file. For example, "staff.xlsx" gives
            // Extension "xlsx" after the leading dot is trimmed, and a name without a dot gives an
            // empty Extension. LayoutType holds the display-name string of LayoutType.Users.
            var layout = new LayoutProcess
            {
                Name = file.Name,
                Extension = Path.GetExtension(file.Name).TrimStart('.'),
                Size = file.Size,
                LayoutType = EnumManager.GetDisplayName<LayoutType>(LayoutType.Users)
            };

            // The file content travels inside the JSON request as a base64 string built from the
            // byte array, not as a multipart upload.
            var request = new LayoutUploadRequest
            {
                Layout = layout,
                Content = await bytes.ConvertFileToBase64()
            };

            var response = await _apiPetitionHandler.PostAsync("layoutProcess/UploadLayout", request);

            if (string.IsNullOrEmpty(response))
                return false;

            using var jsonDocument = JsonDocument.Parse(response);

            // The result is the response's "Success" boolean, so a well-formed reply can still
            // return false.
            return JsonSerializer.Deserialize<bool>(jsonDocument.RootElement.GetProperty("Success"));
        }

        public async Task<string> DownloadImportLayout()
        {
            var response = await _apiPetitionHandler.GetAsync("layoutProcess/DownloadUserLayout");

            if (string.IsNullOrEmpty(response))
                return null;

            using var jsonDocument = JsonDocument.Parse(response);

            // For a JSON string value, JsonElement.ToString returns the unquoted text; for any
            // other kind it returns the raw JSON.
            return jsonDocument.RootElement.GetProperty("File").ToString();
        }

    }
}
