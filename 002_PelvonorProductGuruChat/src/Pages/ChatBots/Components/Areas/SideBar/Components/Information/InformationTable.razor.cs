using MudBlazor;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Application.Models.Request.Chatbots;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas;

public partial class InformationTable
{
    [Parameter] public Guid BotId { get; set; }
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private HttpClient httpClient { get; set; } = new();
    private HashSet<InformationViewModelDto> selectedItems = new();
    private MudTable<InformationViewModelDto> tabela = new();
    private MudSelect<string> filterSelect = new();
    private string filter = FilterOption.All;
    private string search = "";
    private Guid userId;
    private int _selectedRowNumber = 0;
    private int _rowsPerPage = 8;
    private MudDataGrid<InformationViewModelDto>? _grid;

    public void Cancel() => MudDialog.Cancel();
    public void Submit() => MudDialog.Cancel();

    private async Task<TableData<InformationViewModelDto>> ServerData(TableState _)
    {
        return new TableData<InformationViewModelDto>
        {
            TotalItems = await DocumentService.Count(BotId),
            Items = await DocumentService.List(botId: BotId)
        };
    }

    private async void Refresh()
    {




        if(selectedItems.Count != 0)
        {
            string[]? ids = selectedItems.Select(_ => _.UniqueIdentifier.ToString()).ToArray();

            if (ids is null) { return; }

            OperationResult? deleted = (await DocumentService.Delete(ids!, BotId)) as OperationResult;

            if (deleted?.Success == true)
            {
                Snackbar.Add("Apagado com sucesso!", Severity.Success);
                tabela.ReloadServerData();
                return;
            }

            string[]? exceptions = deleted?.Exceptions;

            if (exceptions is not null)
            {
                for (int i = 0; i < exceptions?.Length; i++)
                {
                    Snackbar.Add(exceptions![i], Severity.Error);
                }
            }

        }


    }

    private bool QuickFilter(InformationViewModelDto documentModel)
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
    }
}
