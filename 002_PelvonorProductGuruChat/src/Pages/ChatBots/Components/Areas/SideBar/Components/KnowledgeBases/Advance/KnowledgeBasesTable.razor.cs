using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.StateServices;
using Microsoft.AspNetCore.Http;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Advance;

public partial class KnowledgeBasesTable: IDisposable
{
    
    [Parameter][EditorRequired] public Guid BotId { get; set; }
    [Parameter] public string History { get; set; } = string.Empty;
    private HashSet<DocumentViewModel> selectedItems = [];
    private MudSelect<string> filterSelect = new();
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private MudTable<DocumentViewModel> tabela = new();
    private List<string> filter = [];
    private Guid userId;
    private static string search = "";
    private CancellationTokenSource? cts;

    public void Cancel() => MudDialog.Cancel();
    public void Submit()
    {
        MudDialog.Close();
    }

    protected override void OnInitialized()
    {
        DocumentStatusTrackerStateServices.OnChange += StateHasChanged;
        NavigationManager.LocationChanged += async (sender, args) =>
        {
            await CloseAllNotifications();
            cts?.Cancel();
        };
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            bool _ = await JsRuntime.InvokeAsync<bool>("localStorage.setItem", "sidebar-collapsed", "true");
        }
    }

    private async Task<HashSet<string>?> GetFilterValuesAsync()
    {
        var map = await DocumentService.GetMap(BotId);
        var filters = map?.FilterRelacionals ?? new();
        
        List<string>? r = filter;

        r.AddRange(filters.Select(_ => _?.ExcelValue ?? string.Empty).ToHashSet());

        return r.ToHashSet()!;
    }

    private async Task<List<DocumentViewModel?>> GetDocuments()
    {
        return await DocumentService.List(BotId) ?? [];
    }

    private async Task<TableData<DocumentViewModel>> ServerData(TableState _)
    {
        return new TableData<DocumentViewModel>
        {
            TotalItems = await DocumentService.Count(BotId),
            Items = await DocumentService.List(botId: BotId)
        };
    }

    private bool QuickFilter(DocumentViewModel documentModel)
    {
        if (string.IsNullOrWhiteSpace(search))
            return true;

        if (documentModel?.Id.ToString().Contains(search, StringComparison.OrdinalIgnoreCase) == true)
        {
            return true;
        }

        if (documentModel?.Title!.Contains(search, StringComparison.OrdinalIgnoreCase) == true)
        {
            return true;
        }

        return false;
    }

    private void OnSearch(string text)
    {
        search = text;
        tabela.ReloadServerData();
    }

    private async void Refresh()
    {


        if(selectedItems.Count != 0)
        {
            string[] ids = selectedItems.Select(_=>_?.UniqueIdentifier.ToString()).ToArray()!;
            OperationResult? deleted = await DocumentService.Delete(ids!, BotId) as OperationResult;

            if (deleted?.Success == true)
            {
                Snackbar.Add("Apagado com sucesso!", Severity.Success);
                tabela.ReloadServerData();
                return;
            }

            if (deleted?.Exceptions is not null)
            {
                string[] exceptions = deleted?.Exceptions! as string[];
                for (int i = 0; i < exceptions?.Length; i++)
                {
                    Snackbar.Add(exceptions![i], Severity.Error);
                }
                return;
            }

        }

    }

    private void OnFilterChanged(IEnumerable<string> e)
    {
        filter = [.. e];

        tabela.ReloadServerData();
    }

    private async Task BulkDownload()
    {
        if (selectedItems.Count == 0) { return; }

        OperationResult? operation = await DocumentService.DownloadBulked(selectedItems.ToList());

        if (operation.Success)
        {
            _ = (string?)operation.Data ?? throw new ArgumentException(null, nameof(operation.Data));

            HttpClient client = new();

            Stream? stream = null;
            try
            {
                HttpResponseMessage result = await client.GetAsync((string?)operation.Data);

                stream = await result.Content.ReadAsStreamAsync();
                using DotNetStreamReference streamReference = new(stream);

                await JsRuntime.InvokeVoidAsync("downloadFileFromStream", "archive.zip", streamReference);

                stream.Close();
                client.Dispose();
            }
            catch
            {
                if (stream != null) { stream.Close(); }
                client.Dispose();
            }
            return;
        }

        if (operation.Exceptions is not null)
        {
            for (int i = 0; i < operation.Exceptions.Length; i++)
            {
                Snackbar.Add(operation.Exceptions[i], Severity.Error);
            }
        }
    }

    public void Dispose()
    {
        DocumentStatusTrackerStateServices.OnChange -= StateHasChanged;
    }

}
