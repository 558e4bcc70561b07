using System.Linq.Expressions;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.Shared.Component.Forms;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.ApiServices;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;

/// <summary>
/// Modal that stores a free-text comment as a ChatMsgFeedback for the selected bot.
/// </summary>
public class ModalSaveFeedback : ComponentBase
{
    private string _formId = "";
    [Inject] private ContactBotStateServices SelectedContactState { get; set; }
    [Inject] private AuthStateServices AuthStateServices { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private IChatMsgFeedbackApiServices SavedMessageFeedbackApiService { get; set; }
    [Inject] private ExternalConversationState<bool> ExternalConversation { get; set; }
    public Modal Instance { get; set; }
    public ChatMsgFeedback message = new ChatMsgFeedback();
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // SelectedContactState.Bot must be set before this component initializes. Including the
        // bot id keeps the form id distinct for each bot.
        _formId = $"{SelectedContactState.Bot.Id}-modal-save-feedback-message";
    }

    private async Task HandleSubmit()
    {
        if (SelectedContactState?.Bot != null)
        {
            User authenticatedUser = AuthStateServices.GetAuthenticatedUser();
            // With no authenticated user the feedback is still sent, with Guid.Empty and
            // "anonymous".
            Guid userId = authenticatedUser?.Id ?? Guid.Empty;
            string userEmail = authenticatedUser?.Email ?? "anonymous";
            Instance.ShowLoading();

            if (!string.IsNullOrEmpty(message.Comment) || !string.IsNullOrWhiteSpace(message.Comment))
            {
                try
                {
                    // Tenant and user fields are set at submit time and overwrite any values
                    // already on the model.
                    message.TenantId = SelectedContactState.Bot.TenantId;
                    message.TenantName = SelectedContactState.Bot.TenantName;
                    message.UserEmail = userEmail;
                    message.UserId = userId;

                    await SavedMessageFeedbackApiService.Create(message);
                }
                catch (Exception ex)
                {
                    // A failed Create is written to the console and not rethrown; the model is
                    // still reset and the modal closed.
                    Console.WriteLine("Error: {0}", ex.Message);
                }
                message = new ChatMsgFeedback();

                Instance.Close();
            }

            // Runs on every path; when the comment is empty nothing is sent and the modal stays
            // open.
            Instance.HideLoading();
        }

        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "ShowLoadBar", true);
        builder.AddComponentParameter(2, "Id", "modal-save-feedback");
        builder.AddAttribute(3, "Title", (RenderFragment)(title => title.AddMarkupContent(4, "More Feedback")));
        builder.AddAttribute(5, "Body", (RenderFragment)BuildBody);
        builder.AddAttribute(20, "Footer", (RenderFragment)BuildFooter);
        builder.AddComponentReferenceCapture(32, modal => Instance = (Modal)modal);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(6);
        builder.AddComponentParameter(7, "Model", message);
        builder.AddComponentParameter(8, "id", _formId);
        builder.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
        builder.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenElement(11, "div");
            form.AddAttribute(12, "class", "mb-3");
            form.AddMarkupContent(13, "<label for=\"message-feedback-saved\" class=\"form-label\">Comment</label>");
            form.OpenComponent<GuruInputText>(14);
            form.AddComponentParameter(15, "class", "form-control");
            form.AddComponentParameter(16, "id", "message-feedback-saved");
            form.AddComponentParameter(17, "Value", message.Comment);
            form.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => message.Comment = value));
            // Value, ValueChanged and ValueExpression together do what @bind-Value does;
            // ValueExpression names the model field for the EditForm.
            form.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => message.Comment));
            form.CloseComponent();
            form.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(21, "button");
        // While loading the button becomes type "button", so a click cannot submit the form again.
        builder.AddAttribute(22, "type", Instance.IsLoading ? "button" : "submit");
        // The button sits in the footer, outside the form element; the HTML form attribute ties it
        // to the EditForm by id, so this must equal the id given to the EditForm.
        builder.AddAttribute(23, "form", _formId);
        builder.AddAttribute(24, "class", "btn btn-action-modal " + (Instance.IsLoading ? "not-allowed" : ""));
        builder.AddMarkupContent(25, "Save");
        builder.CloseElement();

        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "type", "button");
        builder.AddAttribute(29, "class", "btn btn-cancel-modal");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Instance.Close(null)));
        builder.AddContent(31, "Close");
        builder.CloseElement();
    }
}
