using MudBlazor;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Models;
using Pelvonor.Product.Guru.Application.Models.Request.Users;
using Pelvonor.Product.Guru.Chat.Models.Request.Chatbots;
using Pelvonor.Product.Guru.Chat.StateServices;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

public partial class ModalAddUserToBot
{
    [Parameter] public Guid BotId { get; set; }
    private CreateUserToChatbot AddUserToChatbotModel = new();
    private MudTable<UserBotDto>? tabela;
    private bool isLoading = true;
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private bool canCancelOnEscKey = false;
    private bool backdropClick = false;
    private MaxWidth? maxWidth = MaxWidth.Small;
    private Breakpoint fullWidth = Breakpoint.Md;
    private Guid SelectedRoleId;
    private List<RoleDto> RoleList = new();
    private List<ListUsersBotDto> UsersList = new();

    protected override async Task OnInitializedAsync()
    {
        RoleList = await RoleService.List();
        UsersList = await UsersBotService.List(BotId);
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private async Task AddUser()
    {
        ApplicationUserStateServices.DoStateHasChanged(ApplicationUserStateServices.ApplicationUser);

        MudDialog.Close(DialogResult.Ok(this));
    }

}
