using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.Shared.Component.Forms;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Prompting.Modals;
using PartialPrompt = Pelvonor.Product.Guru.Domain.PartialPrompt;

/// <summary>
/// Edit dialog for one partial prompt. PartialPrompt is a public field so the opener can hand in
/// the record, and the form edits that object in place.
/// </summary>
public class ModalUpdatePartialPrompt : ComponentBase
{
    /// <summary>
    /// Blazor's diff matches frames by sequence number, so each number must stay constant and
    /// unique per source position when markup is added or moved.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "ShowLoadBar", false);
        builder.AddAttribute(2, "Title", (RenderFragment)(title =>
        {
            title.AddMarkupContent(3, "\r\n        Edit\r\n    ");
        }));
        builder.AddAttribute(4, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(5);
            body.AddComponentParameter(6, "Model", PartialPrompt);
            // The submit button sits in the modal footer, outside the EditForm, and reaches the
            // form through the HTML form attribute carrying this id. A fresh Guid per instance
            // keeps two modals from sharing it.
            body.AddComponentParameter(7, "id", _formId);
            body.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            body.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(10, "div");
                form.AddAttribute(11, "class", "mb-3");
                form.AddMarkupContent(12, "<label for=\"addPartialPrompt-name\" class=\"form-label\">\r\n                Name\r\n            </label>\r\n            ");
                form.OpenComponent<GuruInputText>(13);
                form.AddComponentParameter(14, "id", "addPartialPrompt-name");
                form.AddComponentParameter(15, "class", "form-control");
                // Name is read-only here, so only Prompt can change. Name is still bound so the
                // submit check sees it.
                form.AddComponentParameter(16, "readonly", true);
                form.AddComponentParameter(17, "Value", PartialPrompt.Name);
                form.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PartialPrompt.Name = value));
                // EditForm validation identifies the field through this expression, so it must
                // name the same property as Value.
                form.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => PartialPrompt.Name));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(20, "\r\n        ");
                form.OpenElement(21, "div");
                form.AddAttribute(22, "class", "mb-3");
                form.AddMarkupContent(23, "<label for=\"addPartialPrompt-prompt\" class=\"form-label\">\r\n                Prompt\r\n            </label>\r\n            ");
                form.OpenComponent<GuruInputTextArea>(24);
                form.AddComponentParameter(25, "id", "addPartialPrompt-prompt");
                form.AddComponentParameter(26, "Rows", "5");
                form.AddComponentParameter(27, "class", "form-control");
                form.AddComponentParameter(28, "placeholder", "Enter prompt");
                // This only stops the browser from submitting an empty prompt. HandleSubmit
                // repeats the check.
                form.AddComponentParameter(29, "required", true);
                form.AddComponentParameter(30, "Value", PartialPrompt.Prompt);
                form.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PartialPrompt.Prompt = value));
                form.AddComponentParameter(32, "ValueExpression", (Expression<Func<string>>)(() => PartialPrompt.Prompt));
                form.CloseComponent();
                form.CloseElement();
            }));
            body.CloseComponent();
        }));
        builder.AddAttribute(33, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(34, "button");
            footer.AddAttribute(35, "type", Instance.IsLoading ? "" : "submit");
            footer.AddAttribute(36, "form", _formId);
            footer.AddAttribute(37, "class", "btn btn-action-modal");
            footer.AddContent(38, Instance.IsLoading ? "Saving..." : "Edit");
            footer.CloseElement();
            footer.AddMarkupContent(39, "\r\n        ");
            footer.OpenElement(40, "button");
            footer.AddAttribute(41, "type", "button");
            footer.AddAttribute(42, "class", "btn btn-cancel-modal");
            footer.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Instance.Close()));
            footer.AddContent(44, "Close");
            footer.CloseElement();
        }));
        // Instance is assigned through this reference capture, not through a parameter.
        builder.AddComponentReferenceCapture(45, reference => Instance = (Modal)reference);
        builder.CloseComponent();
    }

    [Inject]
    private GenericStateService<List<PartialPrompt>> PartialPromptState { get; set; }

    [Inject]
    private IPartialPromptApiServices _partialPromptApiServices { get; set; }

    [Inject]
    private AuthStateServices AuthStateServices { get; set; }

    public Modal Instance { get; [param: AllowNull] set; }
    #region Methods

    public async Task HandleSubmit()
    {
        // An empty name or prompt returns before any API call and leaves the modal open with its
        // edits.
        if (string.IsNullOrEmpty(PartialPrompt.Name) || string.IsNullOrEmpty(PartialPrompt.Prompt))
            return;

        // Loading is shown before the awaited request and hidden only after it, whatever the
        // result.
        Instance.ShowLoading();
        var updated = await _partialPromptApiServices.Update(PartialPrompt);

        if (updated != null)
        {
            // Replaces the matching entry in the shared list and then notifies, so every
            // subscriber redraws with the server's returned copy rather than the form object.
            var idx = PartialPromptState.StateValue.FindIndex(x => x.Id == updated.Id);
            PartialPromptState.StateValue[idx] = updated;
            PartialPromptState.NotifyChanged();
        }

        // The reset also runs when the update returned null, so a failed save discards the edits
        // before the modal closes.
        PartialPrompt = new PartialPrompt();
        Instance.HideLoading();
        Instance.Close();
        StateHasChanged();
    }

    #endregion
    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; }

    private Guid _formId = Guid.NewGuid();
    public PartialPrompt PartialPrompt = new();
}
