/*
 * Renders a modal that saves a chat message bookmark under a name the user types. The render tree
 * is built by hand: a Modal holds an EditForm bound to the public message object. The Save button
 * sits in the footer, outside that form, and reaches it through the shared _formId. On a valid
 * submit, HandleSubmit stamps the bookmark with the selected bot's tenant and the signed-in user's
 * email and sends it to the bookmark API. It then either resets the model and closes the modal or
 * shows an error snackbar. OnInitializedAsync sets _formId from the selected bot before the first
 * render.
 */
using Blazored.LocalStorage;
using Markdig;
using Markdig.Renderers;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using MudBlazor;
using System.Linq.Expressions;
using System.Text.Json;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals
{
    public class ModalSaveMessage : ComponentBase
    {
        /// <summary>
        /// Stays empty until OnInitializedAsync runs. The same value goes to the EditForm's id and
        /// to the Save button's form attribute, which is how a click on Save submits the form.
        /// </summary>
        private string _formId = "";

        [Inject]
        private StateServices.ContactBots.ContactBotStateServices SelectedContactState { get; set; }

        [Inject]
        private IChatMsgBookmarkApiServices SavedMessageApiService { get; set; }

        [Inject]
        private AuthStateServices AuthStateServices { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private ISnackbar Snackbar { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree. HandleSubmit and the footer buttons use
        /// it to show or hide the loading bar and to close the modal.
        /// </summary>
        public Shared.Component.Modal Instance { get; set; }

        /// <summary>
        /// Model of the EditForm; only Name is bound to an input. HandleSubmit fills TenantId and
        /// UserEmail just before sending, and swaps in a fresh object after a successful save so
        /// the next opening starts blank.
        /// </summary>
        public ChatMsgBookmark message = new ChatMsgBookmark();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Shared.Component.Modal>(0);
            builder.AddAttribute(1, "ShowLoadBar", true);
            builder.AddAttribute(2, "Id", "modal-save-instant-message");
            builder.AddAttribute(3, "Title", (RenderFragment)(title =>
            {
                title.AddMarkupContent(4, "Save Message");
            }));
            builder.AddAttribute(5, "Body", (RenderFragment)(body =>
            {
                body.OpenComponent<EditForm>(6);
                body.AddAttribute(7, "Model", message);
                body.AddAttribute(8, "id", _formId);
                // HandleSubmit runs only when the EditForm's validation passes for the model.
                body.AddAttribute(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
                body.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenElement(11, "div");
                    form.AddAttribute(12, "class", "mb-3");
                    form.AddMarkupContent(13, "<label for=\"message-name-saved\" class=\"form-label\">Name</label>");
                    form.OpenComponent<Shared.Component.Forms.GuruInputText>(14);
                    form.AddAttribute(15, "class", "form-control");
                    form.AddAttribute(16, "id", "message-name-saved");
                    form.AddAttribute(17, "Value", message.Name);
                    // Name is bound by hand: Value pushes the current text in and ValueChanged
                    // writes edits back. ValueExpression tells the form which model field the
                    // input stands for, which field-level validation needs.
                    form.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => message.Name = value));
                    form.AddAttribute(19, "ValueExpression", (Expression<Func<string>>)(() => message.Name));
                    form.CloseComponent();
                    form.CloseElement();
                }));
                body.CloseComponent();
            }));
            builder.AddAttribute(20, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(21, "button");
                // While loading, the button turns into type button, so another click cannot submit
                // the form a second time; otherwise it is a submit button aimed at the form by
                // _formId.
                footer.AddAttribute(22, "type", Instance.IsLoading ? "button" : "submit");
                footer.AddAttribute(23, "form", _formId);
                footer.AddAttribute(24, "class", "btn btn-action-modal " + (Instance.IsLoading ? "not-allowed" : ""));
                footer.AddMarkupContent(25, "Save");
                footer.CloseElement();
                footer.OpenElement(26, "button");
                footer.AddAttribute(27, "type", "button");
                footer.AddAttribute(28, "class", "btn btn-cancel-modal");
                // Closes without saving; message keeps whatever name was typed.
                footer.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Instance.Close()));
                footer.AddContent(30, "Close");
                footer.CloseElement();
            }));
            builder.AddComponentReferenceCapture(31, value => Instance = (Shared.Component.Modal)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {

            // For example, a bot with Id abc gives abc-modal-save-message.
            _formId = $"{SelectedContactState.Bot.Id}-modal-save-message";

        }

        private async Task HandleSubmit()
        {
            // With no selected bot nothing is sent, and only the re-render below happens.
            if (SelectedContactState?.Bot != null)
            {
                Instance.ShowLoading();

                // IsNullOrWhiteSpace also covers the empty case. A name of three spaces is
                // rejected, no request is made, and the modal stays open with loading hidden
                // again.
                if (!string.IsNullOrEmpty(message.Name) && !string.IsNullOrWhiteSpace(message.Name))
                {
                    ChatMsgBookmark saved = null;
                    try
                    {
                        message.TenantId = SelectedContactState.Bot.TenantId;
                        message.UserEmail = AuthStateServices.GetAuthenticatedUser().Email;

                        saved = await SavedMessageApiService.Create(message);
                    }
                    catch (Exception)
                    {

                    }

                    // saved is still null both when Create returns null and when it throws,
                    // because the catch discards the exception, so either case ends in the error
                    // snackbar.
                    if (saved == null)
                    {
                        Snackbar.Add("The message could not be saved", Severity.Error);
                    }
                    else
                    {
                        message = new ChatMsgBookmark();
                        Instance.Close();
                    }
                }

                // Reached after success, failure and a rejected name alike.
                Instance.HideLoading();
            }

            // Re-renders so the footer picks up the new IsLoading value and the form shows the
            // current model.
            StateHasChanged();
        }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
    }
}
