/*
 * A Blazor modal component that lets the user grant another user of the same tenant access to the
 * currently selected contact bot. On initialization it builds element ids from the selected bot's
 * id and loads users into a dropdown, which writes the chosen email into a BotACL model bound to
 * an EditForm. The footer's Add button submits that form by id. A valid submit stamps bot and
 * tenant data onto the model, creates the ACL through the API, merges the result into the shared
 * ACL state list, notifies listeners and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Domain;
using MudBlazor;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals
{
    public class ModalAddUserToBot: ComponentBase
    {
        [Inject] private IUserApiServices UserApiServices { get; set; } = null!;
        [Inject] private ContactBotStateServices SelectedContactState { get; set; } = null!;
        [Inject] private BotAclStateServices BotAclStateServices { get; set; } = null!;
        [Inject] private IBotAclApiServices _botaclApiServices { get; set; } = null!;
        [Inject] private AuthStateServices AuthStateServices { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// Both ids start empty and are set in OnInitializedAsync from the selected bot's id; the
        /// label's for attribute and the footer button's form attribute read them.
        /// </summary>
        private string _selectId = "";
        private string _formId = "";

        /// <summary>
        /// Assigned by the component reference capture in BuildRenderTree; the footer and the
        /// submit handler call into it, so they rely on the Modal having been rendered.
        /// </summary>
        public Modal Instance { get; set; } = null!;
        /// <summary>
        /// Form model; it is replaced with a fresh instance after a successful add, so the next use
        /// starts with no email selected.
        /// </summary>
        public BotACL BotUser = new BotACL();
        public bool loading = false;
        public List<User> _users = new List<User>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "ShowLoadBar", true);
            builder.AddComponentParameter(2, "Id", "modal-add-user-to-bot");
            builder.AddAttribute(3, "Title", (RenderFragment)(title =>
            {
                title.AddMarkupContent(4, "\r\n        Add User\r\n    ");
            }));
            builder.AddAttribute(5, "Body", (RenderFragment)(body =>
            {
                body.OpenComponent<EditForm>(6);
                body.AddComponentParameter(7, "Model", BotUser);
                body.AddComponentParameter(8, "id", _formId);
                // Fires only when the EditForm finds BotUser valid.
                body.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleAddUserSubmit));
                body.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenElement(11, "div");
                    form.AddAttribute(12, "class", "mb-3");
                    form.OpenElement(13, "label");
                    form.AddAttribute(14, "for", _selectId);
                    form.AddAttribute(15, "class", "form-label");
                    form.AddMarkupContent(16, "\r\n                Users\r\n            ");
                    form.CloseElement();
                    form.AddMarkupContent(17, "\r\n\r\n            ");

                    form.OpenComponent<MudSelect<string>>(18);
                    form.AddComponentParameter(19, "Placeholder", "Select User");
                    form.AddComponentParameter(20, "Value", BotUser.Email);
                    // Writes the selection straight into the model, so the next render passes it
                    // back as Value.
                    form.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { BotUser.Email = value; }));
                    form.AddAttribute(22, "ChildContent", (RenderFragment)(items =>
                    {
                        // Each option's value is the user's email, shown as "Name (Email)"; while
                        // _users is empty the select has no options.
                        foreach (User user in _users)
                        {
                            items.OpenComponent<MudSelectItem<string>>(23);
                            items.AddComponentParameter(24, "Class", "dropdown-item");
                            items.AddComponentParameter(25, "Value", user.Email);
                            items.AddAttribute(26, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(27, user.Name);
                                text.AddContent(28, " (");
                                text.AddContent(29, user.Email);
                                text.AddContent(30, ")");
                            }));
                            items.CloseComponent();
                        }
                    }));
                    form.CloseComponent();
                    form.CloseElement();
                }));
                body.CloseComponent();
            }));
            builder.AddAttribute(31, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(32, "button");
                // While loading, the type switches to "button", so a click no longer submits the
                // form and cannot start a second Create; the not-allowed class only changes
                // styling.
                footer.AddAttribute(33, "type", Instance.IsLoading ? "button" : "submit");
                // The footer sits outside the EditForm, so the button reaches the form through
                // this id.
                footer.AddAttribute(34, "form", _formId);
                footer.AddAttribute(35, "class", "btn btn-action-modal " + (Instance.IsLoading ? "not-allowed" : ""));
                footer.AddMarkupContent(36, "\r\n            Add\r\n        ");
                footer.CloseElement();
                footer.AddMarkupContent(37, "\r\n        ");
                footer.OpenElement(38, "button");
                footer.AddAttribute(39, "type", "button");
                footer.AddAttribute(40, "class", "btn btn-cancel-modal");
                footer.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Instance.Close()));
                footer.AddContent(42, "Close");
                footer.CloseElement();
            }));
            builder.AddComponentReferenceCapture(43, value => Instance = (Modal)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // For a bot with id 7 this gives "7-select" and "7-modal-add-bot-acl".
            _selectId = $"{SelectedContactState.Bot.Id}-select";
            _formId = $"{SelectedContactState.Bot.Id}-modal-add-bot-acl";

            // Until this await completes the dropdown renders with no users.
            _users = await UserApiServices.GetByTenant();
        }

        private async Task HandleAddUserSubmit()
        {
            // With no selected bot nothing is sent; the handler only re-renders.
            if (SelectedContactState?.Bot != null)
            {
                Instance.ShowLoading();
                BotUser.ContactBotId = SelectedContactState.Bot.Id;
                BotUser.ContactBotname = SelectedContactState.Bot.Name;
                BotUser.TenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId;
                BotUser.TenantName = AuthStateServices.GetAuthenticatedUser().CurrentTenantName;

                // With no email chosen, the loading bar is shown and then hidden, no request is
                // made and the modal stays open.
                if (!string.IsNullOrEmpty(BotUser.Email))
                {
                    var addedBotAcl = await _botaclApiServices.Create(BotUser);
                    // A null result is not added. The Id check keeps an ACL that is already in the
                    // list from appearing twice.
                    if (addedBotAcl != null && !BotAclStateServices.BotAclList.Any(x => x.Id == addedBotAcl.Id))
                    {
                        BotAclStateServices.BotAclList.Add(addedBotAcl);
                    }
                    // Listeners are notified even when nothing was added.
                    BotAclStateServices.NotifyChanged();
                    BotUser = new BotACL();
                    Instance.Close();
                }
                // Runs after Close as well, so the loading state is always cleared once a bot is
                // selected.
                Instance.HideLoading();
            }

            // Re-renders so the footer reflects the loading state and the reset model.
            StateHasChanged();
        }

        [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;
    }
}
