using MudBlazor;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Models;
using Microsoft.JSInterop;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Components;

public partial class UsersTable
{
    private HashSet<UserAdminDto> selectedItems = new();
    private MudDialogInstance? MudDialog { get; set; } = null!;
    private MudTable<UserAdminDto>? tabela;
    private bool isLoading = true;


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            bool _ = await JsRuntime.InvokeAsync<bool>("localStorage.setItem", "sidebar-collapsed", "true");
        }
    }

    public void Cancel() => MudDialog?.Cancel();

    public void Submit() => MudDialog?.Cancel();

    private async Task<TableData<UserAdminDto>> ServerData(TableState _)
    {
        return new TableData<UserAdminDto>
        {
            TotalItems = await UserAdminService.Count(),
            Items = await UserAdminService.List()
        };
    }
}
