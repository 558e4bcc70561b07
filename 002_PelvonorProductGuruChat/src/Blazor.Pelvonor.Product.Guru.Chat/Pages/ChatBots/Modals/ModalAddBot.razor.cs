using MudBlazor;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Application.Models.Request.Chatbots;
using Pelvonor.Product.Guru.Application.Models.Response.Chat;
using Newtonsoft.Json;
using Pelvonor.Product.Guru.Chat.StateServices;
using FilterRelacionalsDto = Pelvonor.Product.Guru.Application.Models.Response.Chatbots.FilterRelacionalsDto;
using Pelvonor.Product.Guru.Application.Models.Request.Users;
using Microsoft.AspNetCore.Components.Forms;
using Pelvonor.Product.Guru.Chat.Helpers;
using Microsoft.AspNetCore.WebUtilities;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

public partial class ModalAddBot: IDisposable
{
    [Parameter] public Guid TenantId { get; set; }
    [Parameter] public Guid ChatbotId { get; set; }
    private CreateBot chatbotViewModel = new();
    private MudTable<InformationViewModelDto>? tabela;
    private UserSessionResponse perfilAutenticadoResponse = new();
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
    private bool canCancelOnEscKey = false;
    private bool backdropClick = false;
    private MaxWidth? maxWidth = MaxWidth.Small;
    private Breakpoint fullWidth = Breakpoint.Md;
    private bool statusFlowise = false;

    protected override async Task OnInitializedAsync()
    {
        const string QUERY_REFERER = "status-flowise";
        var uri = NavManager.ToAbsoluteUri(NavManager.Uri);
        StateStatusFlowiseServices.OnChange += SetValue;

        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue(QUERY_REFERER, out var value))
        {
            statusFlowise = Convert.ToBoolean(value);
        }

        if (IsTenant)
        {
            chatbotViewModel.TenantId = TenantId = await UserSessionService.GetTenant();
        }

        var perfilAutenticado = await NavManager.GetAuthCookie("SessionResponse") ?? string.Empty;
        perfilAutenticadoResponse = JsonConvert.DeserializeObject<UserSessionResponse>(perfilAutenticado)!;
    }

    private async Task OpenInformation(Guid tenantId)
    {
        DialogParameters parameters = new()
        {
            { nameof(IsTenant), IsTenant },
            { nameof(ModalInformationView.TenantId), tenantId }
        };

        var dialog = Dialog.Show<ModalInformationView>("Add information", parameters, Helper.OptionsDialog());

        Task<DialogResult?> informationTask = dialog.Result;

        DialogResult? informationResult = await informationTask;
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    void OnLLMChanged(string? value)
    {
        chatbotViewModel.ApiFlowise = value == FlowiseParameters.FlowiseCloudUrl ? string.Empty : value;
    }

    void OnChatRespondedChanged(string? value)
    {
        chatbotViewModel.IsAPreCannedQuestion = value == "Ie" ? FlowiseParameters.AllowUserType : FlowiseParameters.Dynamic;
    }



    private async Task AddUser()
    {
        ArgumentException.ThrowIfNullOrEmpty(chatbotViewModel.HistoryName);

        if (!await VerifyFilter())
        { return; }

        chatbotViewModel.OpenaiApiKey = perfilAutenticadoResponse.TenantConfiguration?.OpenaiApiKey;
        chatbotViewModel.OpenaiAssistantModel = perfilAutenticadoResponse.TenantConfiguration?.OpenaiAssistantModel;
        chatbotViewModel.OpenaiModelSettingsTemperature = perfilAutenticadoResponse.TenantConfiguration?.OpenaiModelSettingTemperature;
        chatbotViewModel.StatusFlowise = statusFlowise;

        if (chatbotViewModel.TenantId is null || chatbotViewModel.TenantId == Guid.Empty)
        {
            await AddBot();
        }
        else
        {
            await UpdateBot();
        }
    }

    private async Task<bool> VerifyFilter()
    {
        var map = await DocumentService.GetMap(boostId: ChatbotId);

        List<FilterRelacionalDto?> filterRelacional = map?.FilterRelacionals ?? [];

        FilterRelacionalsDto? filterRelacionalDto = chatbotViewModel.Filter;
        HashSet<string>? filterValues = filterRelacionalDto?.Values;

        if (map?.ExcelRow is not null)
        {
            if (filterValues is null)
            {
                Snackbar.Add("Filtros são necessários para finalizar a operação");
                return false;
            }

            foreach (var item in filterValues)
            {
                FilterRelacionalDto? map_item = filterRelacional.FirstOrDefault(_ => _!.ExcelValue == item);
                if (map_item!.HasDescriptor == false || string.IsNullOrEmpty(map_item!.ExcelDescription))
                {
                    Snackbar.Add("Descrição da coluna do filtro é necesária para finalizar a operação");
                    return false;
                }
            }

        }
        return true;
    }

    private async Task AddBot()
    {
        var operation = await ChatbotService.Create(chatbotViewModel);

        if (operation.Success)
        {
            Snackbar.Add("Chatbot criado com sucesso", Severity.Success);
            MudDialog.Close(DialogResult.Ok(this));
            return;
        }

        var exceptions = operation.Exceptions!;
        foreach (var t in exceptions)
        {
            Snackbar.Add(t, Severity.Error);
        }

    }

    private async Task UpdateBot()
    {

        CreateBot? updatedChatbot = await ChatbotService.Update(chatbotViewModel.ChatbotId.GetValueOrDefault(), chatbotViewModel);

        if (updatedChatbot is not null)
        {
            Snackbar.Add("Atualizado com sucesso.", Severity.Success);
            MudDialog.Close(DialogResult.Ok(this));
            return;
        }

        Snackbar.Add("Falhou em atualizar, tente mais tarde.", Severity.Error);


    }

    private async void SetValue()
    {
        statusFlowise = await StateStatusFlowiseServices.GetValueAsync();
        StateHasChanged();
    }

    public void Dispose()
    {
        StateStatusFlowiseServices.OnChange -= SetValue;
        GC.SuppressFinalize(this);
    }
}
