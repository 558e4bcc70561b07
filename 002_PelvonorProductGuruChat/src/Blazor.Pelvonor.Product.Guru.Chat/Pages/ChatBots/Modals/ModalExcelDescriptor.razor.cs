using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.Helpers;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

public partial class ModalExcelDescriptor
{
    private MudTable<ExcelSheetDto>? tabela;
    private bool isLoading = true;
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private Breakpoint breakpoint = Breakpoint.Md;
    private MudTextField<string>? searchField;
    private List<string> columns = [];
    private string? columnSelected;
    private string? descriptionColumn;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            bool _ = await JsRuntime.InvokeAsync<bool>("localStorage.setItem", "sidebar-collapsed", "true");
        }
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task AddUser()
    {
        if(string.IsNullOrEmpty(columnSelected))
        {
            Snackbar.Add("Selecione uma folha de excel", Severity.Error);
            return;
        }
        
        if(string.IsNullOrEmpty(descriptionColumn))
        {
            Snackbar.Add("Adicione uma descrição para a coluna selecionada", Severity.Error);
            return;
        }

        if (Excel.ExcelSheetDto is null){ return; }

        OperationResult operation = await DocumentService.UpdateMap(Excel.ExcelSheetDto.Id, columnSelected, columnSelected!, descriptionColumn!);

        if (operation.Success)
        {
            Snackbar.Add("Coluna editada com sucesso", Severity.Success);
            MudDialog.Close(DialogResult.Ok(operation));
        }
        else
        {
            string[] exception = operation.Exceptions!;
            for (int index = 0; index < exception?.Length;  index++)
            {
                Snackbar.Add(exception[index], Severity.Error);
            }
        }
    }

}
