using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Chat.ApiServices;

/// <summary>
/// Notification calls through the shared petition handler. Create and Update read the result from
/// the envelope's Bot property, while the reads use Data.
/// </summary>
public class NotificationsApiServices : INotificationsApiServices
{
    private readonly AuthStateServices _authStateServices;
    private readonly IApiPetitionHandler _apiPetitionHandler;

    public NotificationsApiServices(AuthStateServices authStateServices, IApiPetitionHandler apiPetitionHandler)
    {
        _authStateServices = authStateServices;
        _apiPetitionHandler = apiPetitionHandler;
    }

    public async Task<Notification> Create(Notification notification, byte[] content = null)
    {
        string contentString = null;
        // Content stays null unless there are bytes, so no empty Base64 string is sent.
        if (content != null && content.Length > 0)
            contentString = await content.ConvertFileToBase64();

        NotificationCreateRequest dto = new()
        {
            Notification = notification,
            Content = contentString
        };

        var strResponse = await _apiPetitionHandler.PostAsync("notification/create", dto);

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Bot").ToString();

        return JsonSerializer.Deserialize<Notification>(str);
    }

    public async Task<Notification> GetById(Guid notificationId)
    {
        var strResponse = await _apiPetitionHandler.GetAsync("notification/getById",
            new { notificationId });

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<Notification>(str);
    }

    public async Task<List<Notification>> Get()
    {
        var strResponse = await _apiPetitionHandler.GetAsync("notification/get");

        // An empty response returns null rather than an empty list.
        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        return JsonSerializer.Deserialize<List<Notification>>(str);
    }

    public async Task<Notification> Update(Notification notification)
    {
        var strResponse = await _apiPetitionHandler.PostAsync("notification/update", notification);

        if (string.IsNullOrEmpty(strResponse)) return null;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Bot").ToString();

        return JsonSerializer.Deserialize<Notification>(str);
    }

    public async Task<bool> Delete(Guid notificationId)
    {
        var strResponse = await _apiPetitionHandler.GetAsync("notification/delete",
            new { notificationId });

        if (string.IsNullOrEmpty(strResponse)) return false;
        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Success").ToString();

        return JsonSerializer.Deserialize<bool>(str);
    }

    public async Task<Tuple<int, List<Notification>>> GetNotificationsPaginated(
        TablePaginationState state)
    {
        // The state object goes to the petition handler as the parameter object itself, not
        // pre-serialized into one query value.
        var strResponse = await _apiPetitionHandler.GetAsync("notification/getPaginated", state);

        if (string.IsNullOrEmpty(strResponse))
        {
            // An empty response yields zero and an empty list, so callers can bind the result
            // without a null check.
            return Tuple.Create(0, new List<Notification>());
        }

        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var str = doc.RootElement.GetProperty("Data").ToString();

        var notifications = JsonSerializer.Deserialize<List<Notification>>(str);
        // The total comes from Count and can exceed the number of items in Data.
        var total = JsonSerializer.Deserialize<int>(doc.RootElement.GetProperty("Count").ToString());

        return Tuple.Create(total, notifications);
    }

    public async Task<string> DownloadContent(Guid notificationId)
    {
        var strResponse = await _apiPetitionHandler.GetAsync("notification/DownloadContent",
            new { notificationId });

        // Returns an empty string, not null, on an empty response.
        if (string.IsNullOrEmpty(strResponse))
            return string.Empty;

        using JsonDocument doc = JsonDocument.Parse(strResponse);
        var notificationContent = doc.RootElement.GetProperty("File").ToString();

        return notificationContent;
    }
}
