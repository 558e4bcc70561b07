using MudBlazor;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Application.Models.Request.Users;
using Pelvonor.Product.Guru.Chat.StateServices;
using Newtonsoft.Json;
using Pelvonor.Product.Guru.Application.Models.Response.Session;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

public partial class ModalAddTenant
{
    [Parameter] public bool IsTenant { get; set; }
    [Parameter] public Guid TenantId { get; set; }
    [Parameter] public Guid UserId { get; set; }
    private SessionInformationModel TenantModel = new();
    private MudTable<TenantDto>? tabela;
    private bool isLoading = true;
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private bool canCancelOnEscKey = false;
    private bool backdropClick = false;
    private MaxWidth? maxWidth = MaxWidth.Small;
    private Breakpoint fullWidth = Breakpoint.Md;
    private Guid SelectedTenantId;
    private bool foundTenant = false;
    private string subDomain ="";
    private List<TenantDto> TenantList = new();

    protected override async Task OnInitializedAsync()
    {
        TenantList = await TenantService.List();
        var sessionInformationResponse = await NavManager.GetAuthCookie("SessionResponse") ?? string.Empty;
        SessionInformationModel? profile = JsonConvert.DeserializeObject<SessionInformationModel>(sessionInformationResponse);
        TenantModel.UserName = profile?.UserName;
        TenantModel.Email = profile?.Email;
        TenantModel.Roles = profile?.Roles;
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task AddOrUpdateTenant()
    {
        OperationResult? operation = new OperationResult();
        TenantDto? currentTenant = new();    
                
        operation = await UserService.AssociateTenant(SelectedTenantId, UserId);

        currentTenant = TenantList.FirstOrDefault(_ => _.Id == SelectedTenantId);

        if(operation.Success)
        {
            ApplicationUserStateServices.DoStateHasChanged(ApplicationUserStateServices.ApplicationUser);
            Snackbar.Add("Usuario associado com sucesso");
            _ = operation.Data ?? throw new Exception("Ocorreu um erro inesperado, tente novamente mais tarde", null);
            TenantModel = (SessionInformationModel?)operation.Data;
            AlertStateServices.DoSuccessStateHasChanged(new(){ IsShow = true, Messages= ["Associado com sucesso!.","Modifique o dominio manualmente caso não tenha sido alterado","Para remover o usuario de um tenant e necessario executar um método, para desvincular o usuario, faça contato."]});

            _ = await NavManager.SetAuthCookie("SessionResponse", operation.Data.ToString()!);
            NavManager.NavigateTo(NavManager.Uri, true);
        }
        else
        {
            Snackbar.Add("Erro ao associar usuario");
            AlertStateServices.DoErrorStateHasChanged(new() { Exceptions = operation.Exceptions, IsShow = true });
        }

        await Task.Delay(7000);
        AlertStateServices.DoSuccessStateHasChanged(new(){ IsShow = false });
        AlertStateServices.DoErrorStateHasChanged(new() { IsShow = false });

        MudDialog.Close(DialogResult.Ok(this));
    }

}
