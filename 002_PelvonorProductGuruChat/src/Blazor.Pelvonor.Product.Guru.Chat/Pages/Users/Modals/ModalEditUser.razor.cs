using MudBlazor;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Models;
using Microsoft.Extensions.Logging;
using Pelvonor.Product.Guru.Application.Models.Resquest.Users.Requests;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Application.Models.Request.Users;
using Pelvonor.Product.Guru.Application.Models.Response.Session;
using Newtonsoft.Json;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Modals;

public partial class ModalEditUser
{
    [Parameter] public Guid Id { get; set; }
    [Parameter] public UserAdminDto? user { get; set; } = null!;
    private UpdateUserAdminRequestModel UserModel = new UpdateUserAdminRequestModel();
    private MudTable<UserAdminDto>? tabela;
    private List<RoleDto> RoleList = new();
    private bool isLoading = true;
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private bool canCancelOnEscKey = false;
    private bool backdropClick = false;
    private bool enableRolesSelect = false;
    private MaxWidth? maxWidth = MaxWidth.Small;
    private Breakpoint fullWidth = Breakpoint.Md;
    public Guid userId;

    protected override async Task OnInitializedAsync()
    {
        UserModel.Email = user!.Email;
        UserModel.Username = user!.UserName;
        UserModel.RoleId = user.RoleIds!.FirstOrDefault();
        RoleList = await RoleService.List();
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task EditUser()
    {
        UpdateUserAdminRequestModel UserModel = new();
        await this.UserModel.GenerateHashPassword();

        string role = RoleList.FirstOrDefault((i) => i.Id == this.UserModel.RoleId)?.NormalizedName ?? string.Empty;

        await UserAdminService.Update(Id, this.UserModel);

        _ =  await Task.WhenAll(
                UserModel.AttachUsers(this.UserModel),
                UserModel.AttachTenants(user?.TenantIds ?? []),
                UserModel.AttachRoles([$"{role.ToLowerInvariant()}:{Id}" ])
            );

        Snackbar.Add("Usuario atualizado com sucesso!", MudBlazor.Severity.Info);
        MudDialog.Close(DialogResult.Ok(Id));
    }

}
