/*
 * Renders a modal dialog, built by hand with a RenderTreeBuilder, that collects a new tenant's
 * name, account code and country. On submit, the tenant is created through the tenant API. An
 * access-control entry linking the signed-in user to the returned tenant is then created, appended
 * to the shared tenant ACL list state and announced, so subscribers re-render. The footer's Add
 * button lies outside the form and submits it by matching the form's generated id. The modal
 * reference captured during rendering drives the loading display and closing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Pelvonor.Product.Guru.Chat.DTO;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals
{
    public class ModalAddTenant: ChatMessageBaseStateServices
    {
        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree; the footer and
        /// HandleSubmit read it for loading state and closing.
        /// </summary>
        public Modal Instance { get; set; } = null!;
        /// <summary>
        /// Form model written directly by the fields' ValueChanged callbacks; the Close button
        /// replaces it with a fresh Tenant so the form reopens empty.
        /// </summary>
        public Tenant NewTenant{ get; set; } = new Tenant();
        /// <summary>
        /// Generated once per component instance and used both as the EditForm id and as the submit
        /// button's form attribute, which is what lets a button rendered in the Footer submit a
        /// form rendered in the Body.
        /// </summary>
        private Guid _formId = Guid.NewGuid();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals tied to code position so the renderer's diff can
            // match frames between renders.
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "Id", "add-tenant-modal");
            builder.AddComponentParameter(2, "ShowLoadBar", true);
            builder.AddAttribute(3, "Title", (RenderFragment)(title =>
            {
                title.AddMarkupContent(4, "\r\n        Add Tenant\r\n    ");
            }));
            builder.AddAttribute(5, "Body", (RenderFragment)(body =>
            {
                body.OpenComponent<EditForm>(6);
                body.AddComponentParameter(7, "id", _formId);
                body.AddComponentParameter(8, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
                body.AddComponentParameter(9, "Model", NewTenant);
                // Each field binds by hand: Value supplies the current property and ValueChanged
                // writes it back, while For points validation messages at that property.
                body.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<MudTextField<string>>(11);
                    form.AddComponentParameter(12, "Label", "Name");
                    form.AddComponentParameter(13, "Class", "mt-3");
                    form.AddComponentParameter(14, "For", (Expression<Func<string>>)(() => NewTenant.Name));
                    form.AddComponentParameter(15, "Value", NewTenant.Name);
                    form.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { NewTenant.Name = value; }));
                    form.CloseComponent();
                    form.AddMarkupContent(17, "\r\n        ");

                    form.OpenComponent<MudTextField<string>>(18);
                    form.AddComponentParameter(19, "Label", "TaxId");
                    form.AddComponentParameter(20, "Class", "mt-3");
                    form.AddComponentParameter(21, "For", (Expression<Func<string>>)(() => NewTenant.AccountCode));
                    form.AddComponentParameter(22, "Value", NewTenant.AccountCode);
                    form.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { NewTenant.AccountCode = value; }));
                    form.CloseComponent();
                    form.AddMarkupContent(24, "\r\n        ");

                    form.OpenComponent<MudSelect<string>>(25);
                    form.AddComponentParameter(26, "Label", "Country");
                    form.AddComponentParameter(27, "Value", NewTenant.Country);
                    form.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { NewTenant.Country = value; }));
                    form.AddAttribute(29, "ChildContent", (RenderFragment)(items =>
                    {
                        // One select item per country entry, storing Value and showing Text;
                        // sequence numbers 30 to 33 repeat on every iteration because they mark
                        // the code position, not the item.
                        foreach (SelectItem country in ConstantModel.List("country"))
                        {
                            items.OpenComponent<MudSelectItem<string>>(30);
                            items.AddComponentParameter(31, "Value", country.Value);
                            items.AddAttribute(32, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(33, country.Text);
                            }));
                            items.CloseComponent();
                        }
                    }));
                    form.CloseComponent();
                }));
                body.CloseComponent();
            }));
            builder.AddAttribute(34, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(35, "button");
                // While loading, the button becomes type "button" so a second click cannot
                // resubmit, and its class and label change to match.
                footer.AddAttribute(36, "type", Instance.IsLoading ? "button" : "submit");
                footer.AddAttribute(37, "form", _formId);
                footer.AddAttribute(38, "class", "btn btn-action-modal " + (Instance.IsLoading ? "not-allowed" : ""));
                footer.AddContent(39, Instance.IsLoading ? "Adding..." : "Add");
                footer.CloseElement();
                footer.AddMarkupContent(40, "\r\n        ");
                footer.OpenElement(41, "button");
                footer.AddAttribute(42, "type", "button");
                footer.AddAttribute(43, "class", "btn btn-cancel-modal");
                // Closing resets NewTenant inside the close callback, discarding anything typed.
                footer.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Instance.Close(() => { NewTenant = new Tenant(); })));
                footer.AddContent(45, "Close");
                footer.CloseElement();
            }));
            builder.AddComponentReferenceCapture(46, value => Instance = (Modal)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns without showing loading when the name is blank (for example "  ", caught by the
        /// whitespace check) or when no user is authenticated.
        /// </summary>
        private async Task HandleSubmit()
        {
            if(string.IsNullOrEmpty(NewTenant.Name) || string.IsNullOrWhiteSpace(NewTenant.Name))
                return;

            var user = AuthStateServices.GetAuthenticatedUser();
            if (user is null)
                return;

            await Instance.ShowLoading();

            // The author recorded on the tenant is the signed-in user's email.
            NewTenant.Author = user.Email;
            var created = await TenantApiServices.Create(this.NewTenant);

            // Fields are copied from the API's returned tenant rather than NewTenant so the entry
            // carries the server-assigned Id.
            TenantACL tenantAcl = new TenantACL()
            {
                Author = user.Email,
                Email = user.Email,
                TenantId = created.Id,
                TenantName = created.Name,
                Country = created.Country,
                AccountCode = created.AccountCode,
                Claims = Configurations.Claims
            };

            tenantAcl = await TenantAclApi.Create(tenantAcl);

            // Adding the server-returned ACL and calling NotifyChanged lets components watching
            // the list show the new tenant without reloading.
            TenantAclListState.StateValue.Add(tenantAcl);
            TenantAclListState.NotifyChanged();

            // Loading is hidden before closing, and StateHasChanged then re-renders this component
            // with the updated state.
            await Instance.HideLoading();
            await Instance.Close();
            StateHasChanged();
        }

        [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;
    }
}
