using MudBlazor;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Application.Models.Resquest.Users.Requests;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Modals;

public partial class ModalAddUser
{
    private CreateUserAdminRequestModel UserModel = new();
    private MudTable<UserAdminDto>? tabela;
    private bool isLoading = true;
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private bool enableRolesSelect = false;
    private bool canCancelOnEscKey = false;
    private bool backdropClick= false;
    private MaxWidth? maxWidth = MaxWidth.Small;
    private Breakpoint fullWidth = Breakpoint.Md;
    private Guid SelectedRoleId;
    private List<RoleDto> RoleList = new();

    protected override async Task OnInitializedAsync()
    {
        RoleList = await RoleService.List();
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task AddUser()
    {
        var operation = await UserAdminService.Create(UserModel);

        if (operation.Success)
        {
            MudDialog.Close(DialogResult.Ok(this));
        }

        var exceptions = operation.Exceptions!;
        for (var i = 0; i < exceptions?.Length; i++)
        {
            Snackbar.Add(exceptions[i], MudBlazor.Severity.Error);
        }
    }

}
