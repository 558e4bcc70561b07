using Ganss.Xss;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Models.Component;
using Pelvonor.Product.Guru.Chat.Pages.Prompting.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.Prompting.Components;
using Pelvonor.Product.Guru.Chat.Pages.Prompting.Modals;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Prompting;

/// <summary>
/// Page that edits the bot prompt of the selected contact bot and lists partial prompts. It
/// subscribes to two state events, so Dispose must run to unsubscribe.
/// </summary>
public class BotPartialPrompt : PromptingBaseStateServices, IDisposable
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// Null until the editor has rendered and its reference is captured. LoadContent and
    /// SavePromptEngineering dereference it with !.
    /// </summary>
    private PromptEngineeringTextEditor? botPrompt;

    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;
    private ContactBot _selectedContact = null!;
    private bool _loading;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "width: 100%; height: 100%; background: var(--background-gadient); overflow: auto; position:relative ; z-index:0; ");

        builder.OpenComponent<TopBarBotPromptEngineering>(2);
        builder.AddComponentParameter(3, "Buttons", new List<BtnOptions>
        {
            new BtnOptions { Text = "Save", Icon = "save", Handler = async () => await SavePromptEngineering() }
        });
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n    ");

        builder.OpenComponent<MudItem>(5);
        builder.AddComponentParameter(6, "xs", 12);
        builder.AddComponentParameter(7, "lg", 12);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
        {
            // Static markup with no binding. The system prompt that gets saved comes from
            // SystemPromptStateService, not from this input.
            content.AddMarkupContent(9, "<div class=\"top-row\" style=\"margin: 50px\"><div class=\"mb-3\"><h4 class=\"p-2 text-center\">\r\n                    System Bot Prompt\r\n                </h4>\r\n                <input type=\"text\" id=\"adduser-name\" class=\"form-control\" style=\"background: #1a1a24\" placeholder=\"System Prompt\"></div></div>");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenComponent<MudItem>(11);
        builder.AddComponentParameter(12, "xs", 12);
        builder.AddComponentParameter(13, "lg", 12);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(15, "div");
            content.AddAttribute(16, "class", "middle-row");
            content.AddAttribute(17, "style", "margin: 50px");
            content.OpenComponent<PromptEngineeringTextEditor>(18);
            content.AddComponentParameter(19, "Title", "Master Bot Prompt");
            content.AddComponentReferenceCapture(20, value => botPrompt = (PromptEngineeringTextEditor)value);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(21, "\r\n    ");

        builder.OpenComponent<MudItem>(22);
        builder.AddComponentParameter(23, "xs", 12);
        builder.AddComponentParameter(24, "lg", 12);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(26, "div");
            content.AddAttribute(27, "class", "bottom-row");
            content.AddAttribute(28, "style", "margin: 50px");
            content.AddMarkupContent(29, "<h3 class=\"p-3 text-center\">Partials Prompts</h3>\r\n            ");
            content.OpenComponent<PartialPromptsTable>(30);
            content.AddComponentParameter(31, "_loading", _loading);
            // Component references are only set after those components render, so the table gets
            // null modals on the first render and the real ones on later renders.
            content.AddComponentParameter(32, "_modalAddPartialPrompt", _modalAddPartialPrompt);
            content.AddComponentParameter(33, "_modalUpdatePartialPrompt", _modalUpdatePartialPrompt);
            content.AddComponentReferenceCapture(34, value => _partialPromptsTable = (PartialPromptsTable)value);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n");

        builder.OpenComponent<ModalAddPartialPrompt>(36);
        builder.AddComponentReferenceCapture(37, value => _modalAddPartialPrompt = (ModalAddPartialPrompt)value);
        builder.CloseComponent();
        builder.AddMarkupContent(38, "\r\n");

        builder.OpenComponent<ModalUpdatePartialPrompt>(39);
        builder.AddComponentReferenceCapture(40, value => _modalUpdatePartialPrompt = (ModalUpdatePartialPrompt)value);
        builder.CloseComponent();
    }

    #region [ On Initialized ]

    protected override async Task OnInitializedAsync()
    {
        _loading = true;
        _selectedContact = ContactBotStateServices.Bot;

        var data = await _partialPromptApi.GetAll();

        PartialPromptState.StateValue = data;
        _loading = false;
        await LoadContent();

        // Either event reloads the prompt for the current bot. Dispose removes exactly these two
        // handlers.
        ContactBotStateServices.OnStateChanged += UpdateBotPartials;
        BotPromptEngineeringViewStateService.OnStateChanged += UpdateBotPartials;

        await InvokeAsync(StateHasChanged);
    }
    #endregion


    private async Task Update()
    {
        _selectedContact = ContactBotStateServices.Bot;
        await LoadContent();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadContent()
    {
        var promptEngineerings = await PromptEngineeringApiServices.GetAll();

        // A null or empty list leaves the editor, the state and the right bar untouched.
        if (promptEngineerings != null && promptEngineerings.Any())
        {
            // Takes the first Bot-type record for the current bot. With no match, a blank
            // PromptEngineering with Id Guid.Empty is used, and saving then treats it as new.
            var botPromptEngineering = promptEngineerings.FirstOrDefault(x => x.Type == (int)PromptsEngineeringTypes.Bot
                && x.BotId == ContactBotStateServices.Bot.Id);

            if (botPromptEngineering != null)
            {
                UpdateState(botPromptEngineering);
            }
            else
            {
                BotPromptStateService.StateValue = new PromptEngineering();
            }

            await botPrompt!.Instance.LoadHTMLContent(BotPromptStateService.StateValue.BotPrompt);

            RightBarOpenCloseBtnStateServices.StateValue = false;
        }
    }

    private async Task SavePromptEngineering()
    {
        // Only the bot prompt text goes through the sanitizer. The system prompt is saved as held
        // in its state.
        HtmlSanitizer sanitizer = new HtmlSanitizer();
        string botPromptTxt = "";

        // Item1 true means an existing record with a non-empty Id was updated. False means a new,
        // unsaved record was built and must be created below.
        var systemPromptUpdated = await HandlePromptEngineeringUpdate(SystemPromptStateService.SystemPrompt, PromptsEngineeringTypes.System, SystemPromptStateService.SystemPrompt.SystemPrompt);

        botPromptTxt = await botPrompt!.Instance.GetText();
        botPromptTxt = sanitizer.Sanitize(botPromptTxt);

        var botPromptUpdated = await HandlePromptEngineeringUpdate(BotPromptStateService.StateValue ?? new PromptEngineering(), PromptsEngineeringTypes.Bot, botPromptTxt);

        if (!systemPromptUpdated.Item1)
        {
            await PromptEngineeringApiServices.Create(systemPromptUpdated.Item2);
        }

        if (!botPromptUpdated.Item1)
        {
            await PromptEngineeringApiServices.Create(botPromptUpdated.Item2);
        }

        // Reloading picks up the records just created, so the next save updates them instead of
        // creating them again.
        await LoadContent();
        await InvokeAsync(StateHasChanged);
        Snackbar.Clear();
        Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopEnd;
        Snackbar.Add("Saved", Severity.Normal);

    }

    /// <summary>
    /// Returns (true, server result) after updating a record that has an Id. Otherwise it returns
    /// (false, new record) stamped with the user's country, tenant and email and the selected bot's
    /// Id.
    /// </summary>
    private async Task<Tuple<bool, PromptEngineering>> HandlePromptEngineeringUpdate(PromptEngineering existingPrompt, PromptsEngineeringTypes promptType, string content)
    {
        if (existingPrompt.Id != Guid.Empty)
        {
            await UpdatePromptText(existingPrompt, content);
            var updated = await PromptEngineeringApiServices.Update(existingPrompt);
            UpdateState(updated);
            return Tuple.Create(true, updated);
        }
        else
        {
            var newPrompt = new PromptEngineering
            {
                Country = AuthStateServices.GetAuthenticatedUser().CurrentCountry,
                TenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId,
                UserName = AuthStateServices.GetAuthenticatedUser().Email,
                BotId = ContactBotStateServices.Bot.Id,
                Type = (int)promptType
            };

            await UpdatePromptText(newPrompt, content);

            return Tuple.Create(false, newPrompt);
        }
    }

    /// <summary>
    /// For any type other than System or Bot, neither state changes.
    /// </summary>
    private void UpdateState(PromptEngineering promptEngineering)
    {
        switch (promptEngineering.Type)
        {
            case (int)PromptsEngineeringTypes.System:
                SystemPromptStateService.SystemPrompt = promptEngineering;
                break;
            case (int)PromptsEngineeringTypes.Bot:
                BotPromptStateService.StateValue = promptEngineering;
                break;
        }
    }

    /// <summary>
    /// Contains no await, so it completes synchronously and returns the same instance it mutated.
    /// </summary>
    private async Task<PromptEngineering> UpdatePromptText(PromptEngineering promptEngineering, string content)
    {
        switch (promptEngineering.Type)
        {
            case (int)PromptsEngineeringTypes.System:
                promptEngineering.SystemPrompt = content;
                break;
            case (int)PromptsEngineeringTypes.Bot:
                promptEngineering.BotPrompt = content;
                break;
        }
        return promptEngineering;
    }

    #region [ Partial Prompts]
    /// <summary>
    /// Handler for both state events. It reloads the prompt for the bot that is now selected.
    /// </summary>
    private void UpdateBotPartials()
    {
        Console.WriteLine("UpdatePromptBots Async");

        LoadContent();
        StateHasChanged();
    }
    private ModalAddPartialPrompt? _modalAddPartialPrompt { get; set; }
    private ModalUpdatePartialPrompt? _modalUpdatePartialPrompt { get; set; }
    private PartialPromptsTable? _partialPromptsTable { get; set; }
    #endregion

    /// <summary>
    /// Must remove the same handler added in OnInitializedAsync, so the state services stop calling
    /// into this page.
    /// </summary>
    public void Dispose()
    {
        ContactBotStateServices.OnStateChanged -= UpdateBotPartials;
        BotPromptEngineeringViewStateService.OnStateChanged -= UpdateBotPartials;
    }
}
