/*
 * Keeps the current bot's knowledge files in memory and sends every file operation to
 * IKnowledgeApiServices. Publish, unpublish, delete and upload each await the API call and then
 * reload the list for the bot held by ContactBotStateServices. After each change, ContactFiles
 * therefore shows the server's list and subscribers are notified. HandleSource separately gathers
 * single files by id into SourceFiles.
 */
using LORVELOR.Guru.Framework.Base;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.Base;

namespace Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;

public class KnowledgeBaseStateService : StateServiceBase
{
    private readonly IKnowledgeApiServices _knowledgeApiServices;
    private readonly ContactBotStateServices _selectedContact;

    public List<FileUpload> SourceFiles { get; set; } = new();

    public KnowledgeBaseStateService(IKnowledgeApiServices knowledgeApiServices,
        ContactBotStateServices selectedContact)
    {
        _knowledgeApiServices = knowledgeApiServices;
        _selectedContact = selectedContact;
        Files = new List<FileUpload>();
    }

    private List<FileUpload> Files { get; set; }

    public List<FileUpload> ContactFiles => Files;

    public async Task<Tuple<int, List<FileUpload>>> GetForTables(TablePaginationState state)
    {
        return await _knowledgeApiServices.Get(state);
    }

    public async Task RefreshListFromServer(int take = 50)
    {
        var list = await _knowledgeApiServices.Get(_selectedContact.Bot.Id, take);
        // This is a reference comparison, so any new list instance that comes back replaces Files
        // and raises a notification, even when its contents are the same.
        if (Files != list)
        {
            Files = list;
            NotifyChanged();
        }
    }

    public async Task PublishFile(Guid fileUploadId)
    {
        // If the API call throws, the refresh below does not run and Files keeps its old contents.
        await _knowledgeApiServices.Publish(fileUploadId);
        await RefreshListFromServer();
    }

    public async Task UnPublishFile(Guid fileUploadId)
    {
        await _knowledgeApiServices.UnPublish(fileUploadId);
        await RefreshListFromServer();
    }

    public async Task DeleteFile(Guid fileUploadId)
    {
        await _knowledgeApiServices.Delete(fileUploadId);
        await RefreshListFromServer();
    }

    public async Task<string> DownloadFile(Guid fileUploadId, bool metadata)
    {
        return await _knowledgeApiServices.DownloadFile(fileUploadId, metadata);
    }

    public async Task Upload(List<Tuple<CustomBrowserFile, byte[]>> selectedFiles)
    {
        await _knowledgeApiServices.Upload(selectedFiles, _selectedContact.Bot.Id);
        await RefreshListFromServer();
    }

    public async Task HandleSource(List<Guid> fileUploadIds)
    {
        foreach (var fileUploadId in fileUploadIds)
        {
            // Ids already in SourceFiles are skipped, so each distinct id is fetched at most once;
            // for example, ids [a, b, a] fetch only a and b. Nothing here clears SourceFiles or
            // calls NotifyChanged.
            if (SourceFiles.Exists(x => x.Id == fileUploadId)) continue;

            var file = await _knowledgeApiServices.Get(fileUploadId);
            if (file is null) continue;

            SourceFiles.Add(file);
        }
    }
}
