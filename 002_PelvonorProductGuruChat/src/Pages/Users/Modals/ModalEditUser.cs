/*
 * Modal form for changing a user's allowed claims and, optionally, an expiry date. EditUser and
 * selectedClaims are public and are read as they stand when Open is called; Open derives the
 * auto-delete switch and the day count from EditUser.LimitDate before showing the dialog. Name and
 * email are shown read-only. A valid submit with at least one claim copies the selection into
 * EditUser, sets a new limit date when auto-delete is on, sends the update for the current tenant,
 * notifies the inherited table state and closes the modal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Chat.Pages.Users.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.Shared.Component.Forms;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Modals
{
    /// <summary>
    /// Inherits UserManagementTableState from UsersBaseStateServices, which the submit handler
    /// notifies after saving.
    /// </summary>
    public class ModalEditUser : UsersBaseStateServices
    {
        [Inject] UserListStateServices UserListStateServices { get; set; }
        [Inject] ApiServices.IUserApiServices UserApiServices { get; set; }
        [Inject] ApiServices.ITenantAclApiServices TenantAclApiServices { get; set; }
        [Inject] Auth.AuthStateServices AuthStateServices { get; set; }
        /// <summary>
        /// Filled by the reference capture when the modal renders; Open, the footer and the submit
        /// handler all dereference it, so none of them can run before the first render.
        /// </summary>
        public Modal Instance { get; [param: AllowNull] set; }

        // EditUser Model
        public User EditUser = new User();
        /// <summary>
        /// Bound two-way to the multi-select; submit does nothing while it is null or empty, and
        /// Open leaves it untouched, so it keeps whatever was last assigned or picked.
        /// </summary>
        public IEnumerable<string>? selectedClaims { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "ShowLoadBar", true);
            builder.AddAttribute(2, "Title", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddMarkupContent(3, "\r\n        Edit User\r\n    ");
            }));
            builder.AddAttribute(4, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenComponent<EditForm>(5);
                // The form edits EditUser in place, so field changes apply to that same User
                // object before anything is saved.
                bodyBuilder.AddComponentParameter(6, "Model", EditUser);
                // The id links this form to the Edit button in the Footer fragment, which sits
                // outside the form element and submits it through its form attribute.
                bodyBuilder.AddComponentParameter(7, "id", _formId);
                bodyBuilder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(HandleEditUserSubmit)));
                bodyBuilder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenElement(10, "div");
                    formBuilder.AddAttribute(11, "class", "mb-3");
                    formBuilder.AddMarkupContent(12, "<label for=\"adduser-name\" class=\"form-label\">\r\n                BotUser Name\r\n            </label>\r\n            ");
                    formBuilder.OpenComponent<GuruInputText>(13);
                    formBuilder.AddComponentParameter(14, "id", "adduser-name");
                    formBuilder.AddComponentParameter(15, "class", "form-control");
                    formBuilder.AddComponentParameter(16, "placeholder", "Enter user name");
                    formBuilder.AddComponentParameter(17, "required", true);
                    // Name is disabled and only displays the user; the binding and ValueExpression
                    // still tie it to the EditForm model.
                    formBuilder.AddComponentParameter(18, "disabled", true);
                    formBuilder.AddComponentParameter(19, "Value", EditUser.Name);
                    formBuilder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(newValue => EditUser.Name = newValue)));
                    formBuilder.AddComponentParameter(21, "ValueExpression", (Expression<Func<string>>)(() => EditUser.Name));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(22, "\r\n        ");

                    formBuilder.OpenElement(23, "div");
                    formBuilder.AddAttribute(24, "class", "mb-3");
                    formBuilder.AddMarkupContent(25, "<label for=\"adduser-email\" class=\"form-label\">\r\n                BotUser Email\r\n            </label>\r\n\r\n            ");
                    formBuilder.OpenComponent<GuruInputText>(26);
                    formBuilder.AddComponentParameter(27, "id", "adduser-email");
                    formBuilder.AddComponentParameter(28, "class", "form-control");
                    formBuilder.AddComponentParameter(29, "placeholder", "Enter user email");
                    formBuilder.AddComponentParameter(30, "required", true);
                    formBuilder.AddComponentParameter(31, "disabled", true);
                    formBuilder.AddComponentParameter(32, "Value", EditUser.Email);
                    formBuilder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(newValue => EditUser.Email = newValue)));
                    formBuilder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => EditUser.Email));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(35, "\r\n        ");

                    formBuilder.OpenElement(36, "div");
                    formBuilder.AddAttribute(37, "class", "mb-3");
                    formBuilder.AddMarkupContent(38, "<label for=\"adduser-roles\" class=\"form-label\">\r\n                Allowed Actions\r\n            </label>\r\n\r\n            ");
                    formBuilder.OpenComponent<MudBlazor.MudSelect<string>>(39);
                    formBuilder.AddComponentParameter(40, "MultiSelection", true);
                    formBuilder.AddComponentParameter(41, "Clearable", true);
                    formBuilder.AddComponentParameter(42, "Required", true);
                    formBuilder.AddComponentParameter(43, "Placeholder", "Select Roles");
                    // These lowercase parameters bind a single string that starts as Nothing
                    // selected; the claims that get saved come from SelectedValues below.
                    formBuilder.AddComponentParameter(44, "value", value);
                    formBuilder.AddComponentParameter(45, "valueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(newValue => value = newValue)));
                    formBuilder.AddComponentParameter(46, "SelectedValues", selectedClaims);
                    // Each change to the selection replaces selectedClaims, which
                    // HandleEditUserSubmit later copies into EditUser.Claims.
                    formBuilder.AddComponentParameter(47, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, new Action<IEnumerable<string>>(newValue => selectedClaims = newValue)));
                    formBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(selectBuilder =>
                    {
                        // A SuperAdmin is offered every configured claim; any other user sees only
                        // the claims in their own token, so the list offers no claim beyond what
                        // the signed-in user has.
                        var claims = ClaimsChecker.IsAllowed(new[] { "SuperAdmin" }) ? Configurations.Claims : ClaimsChecker.GetTokenClaims();
                        foreach (var claim in claims)
                        {
                            selectBuilder.OpenComponent<MudBlazor.MudSelectItem<string>>(49);
                            selectBuilder.AddComponentParameter(50, "Value", claim);
                            selectBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(itemBuilder =>
                            {
                                itemBuilder.AddContent(52, claim);
                            }));
                            selectBuilder.CloseComponent();
                        }
                    }));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(53, "\r\n        ");

                    formBuilder.OpenElement(54, "div");
                    formBuilder.AddAttribute(55, "class", "mb-3");
                    formBuilder.OpenElement(56, "div");
                    formBuilder.AddAttribute(57, "class", "form-check form-switch");
                    formBuilder.AddAttribute(58, "style", "padding: 0");
                    formBuilder.AddMarkupContent(59, "<label class=\"form-check-label\" for=\"addbot-block-private\">Auto Deletable</label>\r\n                ");
                    formBuilder.OpenElement(60, "input");
                    formBuilder.AddAttribute(61, "type", "checkbox");
                    formBuilder.AddAttribute(62, "class", "form-check-input");
                    formBuilder.AddAttribute(63, "id", "addbot-block-private");
                    formBuilder.AddAttribute(64, "style", "float: right");
                    // The checkbox binds _autoDeletable through a binder; SetUpdatesAttributeName
                    // tells the renderer that onchange updates checked, so the box and the field
                    // stay in step.
                    formBuilder.AddAttribute(65, "checked", BindConverter.FormatValue(_autoDeletable));
                    formBuilder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(newValue => _autoDeletable = newValue), _autoDeletable));
                    formBuilder.SetUpdatesAttributeName("checked");
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();

                    // The date and day fields render only while the switch is on; toggling it
                    // triggers a rerender through the event callback, which adds or removes them.
                    if (_autoDeletable)
                    {
                        formBuilder.OpenElement(67, "div");
                        formBuilder.AddAttribute(68, "class", "mb-3");
                        formBuilder.AddMarkupContent(69, "<label for=\"adduser-limit-days\" class=\"form-label\">\r\n                    Limit Date\r\n                </label>\r\n\r\n                ");
                        formBuilder.OpenComponent<GuruInputText>(70);
                        formBuilder.AddComponentParameter(71, "id", "adduser-limit-days");
                        // Shows the stored limit date read-only, and the box is empty when there
                        // is no date. Submit recomputes the date from the day count, so this can
                        // show the older value until the form is saved.
                        formBuilder.AddComponentParameter(72, "value", EditUser.LimitDate?.ToShortDateString());
                        formBuilder.AddComponentParameter(73, "class", "form-control");
                        formBuilder.AddComponentParameter(74, "required", true);
                        formBuilder.AddComponentParameter(75, "disabled", true);
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();

                        formBuilder.OpenElement(76, "div");
                        formBuilder.AddAttribute(77, "class", "mb-3");
                        formBuilder.AddMarkupContent(78, "<label for=\"adduser-number-of-days\" class=\"form-label\">\r\n                    Number of Days Permited\r\n                </label>\r\n                ");
                        formBuilder.OpenComponent<InputNumber<int>>(79);
                        formBuilder.AddComponentParameter(80, "class", "form-control");
                        formBuilder.AddComponentParameter(81, "id", "adduser-number-of-days");
                        // The day count edited here is what submit turns into a new limit date;
                        // Open fills it from the current LimitDate.
                        formBuilder.AddComponentParameter(82, "Value", _numberOfDays);
                        formBuilder.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<int>(this, new Action<int>(newValue => _numberOfDays = newValue)));
                        formBuilder.AddComponentParameter(84, "ValueExpression", (Expression<Func<int>>)(() => _numberOfDays));
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();
                    }
                }));
                bodyBuilder.CloseComponent();
            }));
            builder.AddAttribute(85, "Footer", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(86, "button");
                // While the modal is loading, the button becomes a plain button labelled
                // Saving..., so pressing it again does not resubmit the form.
                footerBuilder.AddAttribute(87, "type", Instance.IsLoading ? "button" : "submit");
                footerBuilder.AddAttribute(88, "form", _formId);
                footerBuilder.AddAttribute(89, "class", "btn btn-action-modal");
                footerBuilder.AddContent(90, Instance.IsLoading ? "Saving..." : "Edit");
                footerBuilder.CloseElement();
                footerBuilder.AddMarkupContent(91, "\r\n        ");
                footerBuilder.OpenElement(92, "button");
                footerBuilder.AddAttribute(93, "type", "button");
                footerBuilder.AddAttribute(94, "class", "btn btn-cancel-modal");
                footerBuilder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Instance.Close())));
                footerBuilder.AddContent(96, "Close");
                footerBuilder.CloseElement();
            }));
            builder.AddComponentReferenceCapture(97, component => Instance = (Modal)component);
            builder.CloseComponent();
        }

        // Submit EditUser Form
        private async Task HandleEditUserSubmit()
        {
            // Returns without a message when no claim is selected, so nothing is saved and the
            // modal stays open.
            if (selectedClaims == null || !selectedClaims.Any()) return;

            Instance.ShowLoading();
            if (_autoDeletable)
            {
                // Only the upper bound is enforced: 120 becomes 90 and 30 stays 30, giving a
                // LimitDate 30 days after the current UTC time. When the switch is off, LimitDate
                // is left as it was loaded.
                _numberOfDays = _numberOfDays > 90 ? 90 : _numberOfDays;
                EditUser.LimitDate = DateTime.UtcNow.AddDays(_numberOfDays);
            }

            // The selection replaces the user's claims as a whole and is not merged with them.
            EditUser.Claims = selectedClaims.ToList();

            // The update is scoped to the tenant currently selected by the signed-in user, not to
            // any tenant stored on EditUser.
            var tenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId;

            // The call is awaited before the table is notified, so listeners see the state after
            // the update has finished.
            await UserApiServices?.UpdateClaims(EditUser, tenantId);
            // Notify State Management
            UserManagementTableState?.NotifyChanged();

            Instance.HideLoading();
            Instance.Close();

            StateHasChanged();
        }

        /// <summary>
        /// A fresh Guid per instance keeps the form id unique, so the footer button cannot target
        /// another modal's form on the same page.
        /// </summary>
        private Guid _formId = Guid.NewGuid();

        /// <summary>
        /// Resets the auto-delete state, derives it from EditUser.LimitDate, then shows the modal;
        /// EditUser must be assigned before this call for the switch to reflect the right user.
        /// </summary>
        public async Task Open()
        {
            _autoDeletable = default;
            _numberOfDays = default;
            // A null or default(DateTime) limit means no expiry, which leaves the switch off and
            // the day count at zero.
            if (EditUser.LimitDate != null && EditUser.LimitDate != default(DateTime))
            {
                _autoDeletable = true;
                // TimeSpan.Days keeps only whole days: a limit 10 days and 20 hours away gives 10,
                // and a limit already in the past gives zero or a negative count.
                _numberOfDays = (EditUser.LimitDate - DateTime.UtcNow)!.Value.Days;
            }
            await Instance.Open();
        }

        // Num of Days the User is able to stay
        private bool _autoDeletable;
        /// <summary>
        /// Holds the number of days requested; submit caps it at 90 before computing the limit
        /// date.
        /// </summary>
        private int _numberOfDays;
        private DateTime _limitDays;

        /// <summary>
        /// Backing value for the select's lowercase value binding; the saved claims do not come
        /// from it.
        /// </summary>
        string value { get; set; } = "Nothing selected";

        /// <summary>
        /// Used while rendering the claim list to choose between all configured claims and the
        /// token's own claims.
        /// </summary>
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
    }
}
