/*
 * Shows a modal for creating a user, with its Blazor render tree built by hand: a Modal component
 * whose body holds an EditForm bound to NewUser and whose footer holds the Add and Close buttons.
 * Field edits write straight into NewUser, or into private fields for the chosen claims, the
 * auto-delete switch and the day count. On a valid submit, HandleAddUserSubmit copies tenant data
 * from the signed-in user and creates the user through the API. It then adds the result to the
 * shared user list state, notifies listeners, closes the modal and resets the auto-delete fields.
 * The footer and the submit handler both reach the modal through Instance, which is set by the
 * reference capture during rendering.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Users.BaseStateServices;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Modals;

/// <summary>
/// UserManagementTableState, used after a successful add, is not declared here and comes from the
/// base class.
/// </summary>
public class ModalAddUser : UsersBaseStateServices
{
    [Inject]
    private UserListStateServices UserListStateServices { get; set; } = null!;

    [Inject]
    private IUserApiServices UserApiServices { get; set; } = null!;

    [Inject]
    private SelectedTenantStateServices SelectedTenantState { get; set; } = null!;

    [Inject]
    private AuthStateServices AuthStateServices { get; set; } = null!;

    /// <summary>
    /// Assigned by the component reference capture in BuildRenderTree, and dereferenced without
    /// checks by the footer and the submit handler.
    /// </summary>
    public Shared.Component.Modal? Instance { get; set; } = null!;

    /// <summary>
    /// The footer's submit button sits outside the EditForm, so it names this id in its HTML form
    /// attribute to submit that form; a fresh Guid per instance keeps two open modals from
    /// targeting each other's form.
    /// </summary>
    private readonly Guid _formId = Guid.NewGuid();

    /// <summary>
    /// Form model; after a successful add only the auto-delete fields are reset, so the Name, Email
    /// and other values written here stay on this object.
    /// </summary>
    public User NewUser = new();

    /// <summary>
    /// Bound to the select's single value; the submit handler reads only selectedClaims, which
    /// holds the multi-selection.
    /// </summary>
    private string value { get; set; } = "Nothing selected";
    private IEnumerable<string>? selectedClaims;

    private bool _autoDeletable;
    private int _numberOfDays;

    /// <summary>
    /// Each sequence number marks a fixed source position so the diff can match frames; the body
    /// uses 5–75, the footer 77–87 and this method the rest, so the ranges never overlap.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Shared.Component.Modal>(0);
        builder.AddComponentParameter(1, "ShowLoadBar", true);
        builder.AddAttribute(2, "Title", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddMarkupContent(3, "\r\n        Add New BotUser\r\n    ");
        }));
        builder.AddAttribute(4, "Body", (RenderFragment)BuildBody);
        builder.AddAttribute(76, "Footer", (RenderFragment)BuildFooter);
        builder.AddComponentReferenceCapture(88, component => Instance = (Shared.Component.Modal)component);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(5);
        builder.AddComponentParameter(6, "Model", NewUser);
        builder.AddComponentParameter(7, "id", _formId);
        // Runs HandleAddUserSubmit only after EditForm validation of NewUser passes.
        builder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(HandleAddUserSubmit)));
        // The EditContext argument is ignored; the content reads NewUser and the private fields
        // directly.
        builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "mb-3");
        builder.AddMarkupContent(12, "<label for=\"adduser-name\" class=\"form-label\">\r\n                BotUser Name\r\n            </label>\r\n            ");
        builder.OpenComponent<Shared.Component.Forms.GuruInputText>(13);
        builder.AddComponentParameter(14, "id", "adduser-name");
        builder.AddComponentParameter(15, "class", "form-control");
        builder.AddComponentParameter(16, "placeholder", "Enter user name");
        builder.AddComponentParameter(17, "required", true);
        builder.AddComponentParameter(18, "data-validate", "name");
        builder.AddComponentParameter(19, "Value", NewUser.Name);
        // ValueChanged plus ValueExpression is the manual form of two-way binding; the expression
        // lets the input locate NewUser.Name for validation state.
        builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(newName => NewUser.Name = newName)));
        builder.AddComponentParameter(21, "ValueExpression", (Expression<Func<string>>)(() => NewUser.Name));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n        ");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "mb-3");
        builder.AddMarkupContent(25, "<label for=\"adduser-email\" class=\"form-label\">\r\n                BotUser Email\r\n            </label>\r\n\r\n            ");
        builder.OpenComponent<Shared.Component.Forms.GuruInputText>(26);
        builder.AddComponentParameter(27, "id", "adduser-email");
        builder.AddComponentParameter(28, "class", "form-control");
        builder.AddComponentParameter(29, "placeholder", "Enter user email");
        builder.AddComponentParameter(30, "required", true);
        builder.AddComponentParameter(31, "data-validate", "email");
        builder.AddComponentParameter(32, "Value", NewUser.Email);
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(newEmail => NewUser.Email = newEmail)));
        builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => NewUser.Email));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n        ");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "mb-3");
        builder.AddMarkupContent(38, "<label for=\"adduser-roles\" class=\"form-label\">\r\n                Allowed Actions\r\n            </label>\r\n\r\n            ");
        builder.OpenComponent<MudSelect<string>>(39);
        builder.AddComponentParameter(40, "MultiSelection", true);
        builder.AddComponentParameter(41, "Clearable", true);
        builder.AddComponentParameter(42, "Required", true);
        builder.AddComponentParameter(43, "Placeholder", "Select Actions");
        builder.AddComponentParameter(44, "value", value);
        builder.AddComponentParameter(45, "valueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(selected => value = selected)));
        builder.AddComponentParameter(46, "SelectedValues", selectedClaims);
        builder.AddComponentParameter(47, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, new Action<IEnumerable<string>>(claims => selectedClaims = claims)));
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(itemsBuilder =>
        {
            // SuperAdmins are offered every configured claim, while other users are offered only
            // the claims in their own token.
            var availableClaims = ClaimsChecker.IsAllowed(new[] { "SuperAdmin" })
                ? Global.Configurations.Claims
                : ClaimsChecker.GetTokenClaims();

            foreach (var claim in availableClaims)
            {
                // Reusing one sequence number for every loop item is the expected pattern; the
                // renderer tells the items apart by their position in the loop.
                itemsBuilder.OpenComponent<MudSelectItem<string>>(49);
                itemsBuilder.AddComponentParameter(50, "Value", claim);
                itemsBuilder.AddComponentParameter(51, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(52, claim)));
                itemsBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n        ");

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "mb-3");
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "form-check form-switch");
        builder.AddAttribute(58, "style", "padding: 0");
        builder.AddMarkupContent(59, "<label class=\"form-check-label\" for=\"addbot-block-private\">Auto Deletable</label>\r\n                ");
        builder.OpenElement(60, "input");
        builder.AddAttribute(61, "type", "checkbox");
        builder.AddAttribute(62, "class", "form-check-input");
        builder.AddAttribute(63, "id", "addbot-block-private");
        builder.AddAttribute(64, "style", "float: right");
        // The checked attribute, the onchange binder and SetUpdatesAttributeName together form a
        // checkbox bind, so the renderer tracks the checked state the browser changed.
        builder.AddAttribute(65, "checked", BindConverter.FormatValue(_autoDeletable));
        builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(isChecked => _autoDeletable = isChecked), _autoDeletable));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The day-count field exists only while the switch is on; the onchange callback triggers a
        // re-render that adds or removes it.
        if (_autoDeletable)
        {
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "mb-3");
            builder.AddMarkupContent(69, "<label for=\"adduser-number-of-days\" class=\"form-label\">\r\n                    Number of Days Permited\r\n                </label>\r\n                ");
            builder.OpenComponent<InputNumber<int>>(70);
            builder.AddComponentParameter(71, "class", "form-control");
            builder.AddComponentParameter(72, "id", "adduser-number-of-days");
            builder.AddComponentParameter(73, "Value", _numberOfDays);
            builder.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<int>(this, new Action<int>(days => _numberOfDays = days)));
            builder.AddComponentParameter(75, "ValueExpression", (Expression<Func<int>>)(() => _numberOfDays));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(77, "button");
        // While loading, the button becomes type "button", so further clicks do not submit the
        // form again.
        builder.AddAttribute(78, "type", Instance.IsLoading ? "button" : "submit");
        builder.AddAttribute(79, "form", _formId);
        builder.AddAttribute(80, "class", "btn btn-action-modal");
        builder.AddContent(81, Instance.IsLoading ? "Adding..." : "Add");
        builder.CloseElement();
        builder.AddMarkupContent(82, "\r\n        ");
        builder.OpenElement(83, "button");
        builder.AddAttribute(84, "type", "button");
        builder.AddAttribute(85, "class", "btn btn-cancel-modal");
        // Closing here passes no callback, so _autoDeletable and _numberOfDays keep their values
        // for the next opening.
        builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Instance.Close(null))));
        builder.AddContent(87, "Close");
        builder.CloseElement();
    }

    private async Task HandleAddUserSubmit()
    {
        // With no claim selected, the handler returns before the loading bar or the API call and
        // shows no message.
        if (selectedClaims is null || !selectedClaims.Any())
        {
            return;
        }

        Instance.ShowLoading();

        if (_autoDeletable)
        {
            // Caps the period at 30 days, so 45 becomes 30 while 10 stays 10; the limit is then
            // counted from the current UTC time.
            _numberOfDays = _numberOfDays > 30 ? 30 : _numberOfDays;
            NewUser.LimitDate = DateTime.UtcNow.AddDays(_numberOfDays);
        }

        // Normalises the name through the framework extension and lowercases the email before they
        // are sent.
        NewUser.Name = NewUser.Name.ToCamelCaseWithSpaces();
        NewUser.Email = NewUser.Email.ToLower();
        // Tenant, country and account code come from the signed-in user, not from
        // SelectedTenantState.
        NewUser.CurrentTenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId;
        NewUser.CurrentTenantName = AuthStateServices.GetAuthenticatedUser().CurrentTenantName;
        NewUser.CurrentCountry = AuthStateServices.GetAuthenticatedUser().CurrentCountry;
        NewUser.CurrentAccountCode = AuthStateServices.GetAuthenticatedUser().CurrentAccountCode;
        NewUser.Claims = selectedClaims.ToList();

        // A null result counts as failure: the loading bar is hidden and the modal stays open with
        // the entered data.
        var newUser = await UserApiServices?.Create(NewUser)!;
        if (newUser == null)
        {
            Instance.HideLoading();
            return;
        }
        UserListStateServices.UserList.Add(newUser!);
        // Reference comparison: when the filtered list is a separate list it gets the user too,
        // and when it is the same list, adding again would duplicate the entry.
        if (UserListStateServices.FilteredUserList != UserListStateServices.UserList)
            UserListStateServices.FilteredUserList.Add(newUser!);

        // Both the table state and the list state are notified so their views re-render with the
        // new user.
        UserManagementTableState?.NotifyChanged();
        UserListStateServices.NotifyChanged();

        Instance.HideLoading();
        // The callback handed to Close resets the auto-delete fields.
        Instance.Close(() =>
        {
            _autoDeletable = default;
            _numberOfDays = default;
        });

        StateHasChanged();
    }


    /// <summary>
    /// Supplies the role check and token claims used to build the list of allowed actions.
    /// </summary>
    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; } = null!;
}
