/*
 * Feeds a MudBlazor server-side table with the uploaded files of the currently selected contact
 * bot. MudTable calls ServerData, which turns the table state into a pagination request, adds the
 * bot id and the current search text, and asks the knowledge base state service for one page plus
 * a total count. The table reloads when the knowledge base state changes or the search text
 * changes, and the state subscription is removed on Dispose.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Advance;

public partial class KnowledgeBasesTable : IDisposable
{
    [Inject] private KnowledgeBaseStateService KnowledgeBaseStateService { get; set; }
    [Inject] private ContactBotStateServices ContactBotStateServices { get; set; }

    public MudTable<FileUpload> Table { get; set; }
    private string _searchText;

    protected override void OnInitialized() => KnowledgeBaseStateService.OnStateChanged += ReloadTable;

    /// <summary>
    /// InvokeAsync runs the reload on the component's dispatcher because the event can be raised
    /// outside it; Table is null until the MudTable reference is assigned.
    /// </summary>
    private void ReloadTable() => InvokeAsync(() => Table?.ReloadServerData());

    private async Task<TableData<FileUpload>> ServerData(TableState state, CancellationToken cancellationToken)
    {
        // With no bot selected the service is not called and the table shows zero rows.
        if (ContactBotStateServices.Bot is null)
            return new TableData<FileUpload> { TotalItems = 0, Items = new List<FileUpload>() };

        var pagination = state.Cast<TableState, TablePaginationState>();
        pagination.ContactBotId = ContactBotStateServices.Bot.Id;
        pagination.SearchText = _searchText;

        var files = await KnowledgeBaseStateService.GetForTables(pagination);

        // Item1 is the total row count and Item2 the current page; a null result gives an empty
        // table.
        return new TableData<FileUpload>
        {
            TotalItems = files?.Item1 ?? 0,
            Items = files?.Item2 ?? new List<FileUpload>()
        };
    }

    private void OnSearch(string text)
    {
        _searchText = text;
        // The returned task is discarded; the search text is read later when ServerData runs.
        _ = Table.ReloadServerData();
    }

    public void Dispose() => KnowledgeBaseStateService.OnStateChanged -= ReloadTable;
}
