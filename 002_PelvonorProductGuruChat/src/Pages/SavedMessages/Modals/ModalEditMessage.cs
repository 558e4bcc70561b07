using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.Shared.Component.Forms;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Modals;

/// <summary>
/// A modal form for renaming a bookmark and editing its text. The saved result is written back into
/// the shared list state.
/// </summary>
public class ModalEditMessage : SavedMessagesBaseStatesServices
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = default!;

    /// <summary>
    /// The caller sets this before opening the modal. The inputs write straight into this object as
    /// the user types, so an object taken from the shared list changes in place before saving.
    /// </summary>
    public ChatMsgBookmark message = new();
    /// <summary>
    /// A per-instance form id lets the footer's submit button, which sits outside the EditForm,
    /// target the form through its form attribute.
    /// </summary>
    Guid _formId = Guid.NewGuid();
    public Modal Instance { get; [param: AllowNull] set; } = default!;

    async Task HandleSubmit()
    {
        // The footer reads Instance.IsLoading both for the button label and to drop the submit
        // type while a save is in flight.
        Instance.ShowLoading();

        try
        {
            var result = await ChatMsgBookmarkApi.Update(message);

            // Replaces the selection only if one exists, so saving never creates a selection.
            if (SelectedSavedMessageState.StateValue is not null)
            {
                SelectedSavedMessageState.StateValue = message;
            }

            // The list entry is matched by Id and replaced with the object the API returned.
            var index = SavedMessagesListState.Messages.FindIndex(x => x.Id == message.Id);
            SavedMessagesListState.Messages[index] = result;
            // Notifying the list state makes SavedMessageList reload its messages and redraw.
            SavedMessagesListState.NotifyChanged();
        }
        catch (Exception) { }

        // The modal closes whether the update succeeded or threw.
        Instance.HideLoading();
        Instance.Close();
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Modal>(0);
        __builder.AddComponentParameter(1, "ShowLoadBar", true);
        __builder.AddAttribute(2, "Title", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(3, "\r\n        Edit Message\r\n    ");
        }
        ));
        __builder.AddAttribute(4, "Body", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<EditForm>(5);
            __builder2.AddComponentParameter(6, "Model", (object)message);
            __builder2.AddComponentParameter(7, "id", _formId);
            // HandleSubmit runs only when the form passes validation.
            __builder2.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));

            __builder2.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context =>
            {
                return __builder3 =>
                {
                    __builder3.OpenElement(10, "div");
                    __builder3.AddAttribute(11, "class", "mb-3");
                    __builder3.AddMarkupContent(12, "<label for=\"message-name\" class=\"form-label\">\r\n                Name\r\n            </label>\r\n            ");
                    __builder3.OpenComponent<GuruInputText>(13);
                    __builder3.AddComponentParameter(14, "id", "message-name");
                    __builder3.AddComponentParameter(15, "class", "form-control");
                    __builder3.AddComponentParameter(16, "required", true);
                    __builder3.AddComponentParameter(17, "Value", message.Name);
                    __builder3.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => { message.Name = __value; }));
                    __builder3.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => message.Name));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(20, "\r\n        ");
                    __builder3.OpenElement(21, "div");
                    __builder3.AddAttribute(22, "class", "mb-3");
                    __builder3.AddMarkupContent(23, "<label for=\"message-text\" class=\"form-label\">\r\n                Message\r\n            </label>\r\n            ");
                    __builder3.OpenComponent<GuruInputTextArea>(24);
                    __builder3.AddComponentParameter(25, "id", "message-text");
                    __builder3.AddComponentParameter(26, "class", "form-control edit-message");
                    __builder3.AddComponentParameter(27, "required", true);
                    // Binds the nested text, so message.Message must be set before rendering.
                    __builder3.AddComponentParameter(28, "Value", message.Message.Message);
                    __builder3.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => { message.Message.Message = __value; }));
                    __builder3.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => message.Message.Message));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ;
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(31, "Footer", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(32, "button");
            // While a save is in flight the type is blank, so clicking does not resubmit the form.
            __builder2.AddAttribute(33, "type", Instance.IsLoading ? "" : "submit");
            __builder2.AddAttribute(34, "form", _formId);
            __builder2.AddAttribute(35, "class", "btn btn-action-modal");
            __builder2.AddContent(36, Instance.IsLoading switch
            {
                true => "Saving...",
                false => "Save"
            }
            );
            __builder2.CloseElement();
            __builder2.AddMarkupContent(37, "\r\n        ");
            __builder2.OpenElement(38, "button");
            __builder2.AddAttribute(39, "type", "button");
            __builder2.AddAttribute(40, "class", "btn btn-cancel-modal");
            __builder2.AddAttribute(41, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Instance.Close()));
            __builder2.AddContent(42, "Close");
            __builder2.CloseElement();
        }
        ));
        // Instance becomes usable only after the first render, both here and in SavedMessageList's
        // edit action.
        __builder.AddComponentReferenceCapture(43, __value => { Instance = (Modal)__value; });
        __builder.CloseComponent();
    }
}
