/*
 * Renders a modal form that creates a notification and sends it to the notifications API.
 * BuildRenderTree wraps a Modal: its Body fragment holds an EditForm over NewNotification, and its
 * Footer holds the submit and close buttons. The submit button sits outside the form and reaches
 * it through the shared _formId. A switch on HasTemplateHtml chooses between a .txt upload, which
 * HandleFileChange reads into SelectedFile, and a typed body. On a valid submit, HandleSubmit
 * posts the model with the file bytes, signals the table state and closes the modal through the
 * captured Instance.
 */
using System.Linq.Expressions;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Pages.Notifications.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.Shared.Component.Forms;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Notifications.Modals
{
    public class ModalAddNotification : NotificationBaseStateServices
    {
        /// <summary>
        /// Generated once per component instance. It is rendered both as the form's id and as the
        /// footer button's form attribute, so the button submits the form even though it sits
        /// outside the EditForm markup.
        /// </summary>
        private Guid _formId = Guid.NewGuid();

        /// <summary>
        /// The EditForm validates this model and the inputs write into it through their
        /// ValueChanged callbacks; HandleSubmit sends this same object.
        /// </summary>
        public Notification NewNotification = new Notification();

        [Inject]
        private INotificationsApiServices NotificationsApi { get; set; }

        [Inject]
        private Pelvonor.Product.Guru.Chat.StateServices.SelectedTenantStateServices SelectedTenantState { get; set; }

        [Inject]
        private Auth.AuthStateServices AuthStateServices { get; set; }
        /// <summary>
        /// Set by the component reference capture on the Modal. The footer and HandleSubmit call
        /// its loading and close members, so it must be assigned before they run.
        /// </summary>
        public Modal Instance { get; set; }


        /// <summary>
        /// Holds the bytes of the last accepted .txt upload, or null when none has been chosen; it
        /// is passed to Create alongside the model.
        /// </summary>
        private byte[] SelectedFile { get; set; }

        private string value { get; set; } = "Nothing selected";
        /// <summary>
        /// Fixed text shown in the disabled Notification Type field; nothing in this component
        /// changes it.
        /// </summary>
        private string InputTypeText { get; set; } = "Create User";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "ShowLoadBar", true);
            builder.AddAttribute(2, "Title", (RenderFragment)(title =>
                title.AddMarkupContent(3, "\r\n        Add New Notification\r\n    ")));
            builder.AddAttribute(4, "Body", (RenderFragment)BuildBody);
            // Sequence numbers are spread over this method and the two fragment builders without
            // overlap. They must stay fixed literals so the renderer's diff can match frames
            // between renders.
            builder.AddAttribute(86, "Footer", (RenderFragment)BuildFooter);
            builder.AddComponentReferenceCapture(98, reference => Instance = (Modal)reference);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(5);
            builder.AddComponentParameter(6, "Model", NewNotification);
            builder.AddComponentParameter(7, "id", _formId);
            // HandleSubmit runs only after the EditForm's validation passes for NewNotification.
            builder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The EditContext argument is ignored and the lambda returns BuildFormFields as the
            // form content, so the fields read NewNotification directly.
            builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormFields));
            builder.CloseComponent();
        }

        private void BuildFormFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "mb-3");
            builder.AddMarkupContent(12, "<label for=\"notification-name\" class=\"form-label\">\r\n                Notificacion Name\r\n            </label>\r\n            ");
            builder.OpenComponent<GuruInputText>(13);
            builder.AddComponentParameter(14, "id", "notification-name");
            builder.AddComponentParameter(15, "class", "form-control");
            builder.AddComponentParameter(16, "placeholder", "Enter Notification Name");
            builder.AddComponentParameter(17, "required", true);
            // Value, ValueChanged and ValueExpression together make a two-way binding:
            // ValueChanged writes typed text back to the model, and ValueExpression tells the form
            // which model property this field stands for during validation.
            builder.AddComponentParameter(18, "Value", NewNotification.Name);
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewNotification.Name = text));
            builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => NewNotification.Name));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n        ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "mb-3");
            builder.AddMarkupContent(24, "<label for=\"notification-description\" class=\"form-label\">\r\n                Notificacion Description\r\n            </label>\r\n            ");
            builder.OpenComponent<GuruInputText>(25);
            builder.AddComponentParameter(26, "id", "notification-description");
            builder.AddComponentParameter(27, "class", "form-control");
            builder.AddComponentParameter(28, "placeholder", "Enter Notification Description");
            builder.AddComponentParameter(29, "required", true);
            builder.AddComponentParameter(30, "Value", NewNotification.Description);
            builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewNotification.Description = text));
            builder.AddComponentParameter(32, "ValueExpression", (Expression<Func<string>>)(() => NewNotification.Description));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n        ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "mb-3");
            builder.AddMarkupContent(36, "<label for=\"notification-subject\" class=\"form-label\">\r\n                Notification Subject\r\n            </label>\r\n\r\n            ");
            builder.OpenComponent<GuruInputText>(37);
            builder.AddComponentParameter(38, "id", "notification-subject");
            builder.AddComponentParameter(39, "class", "form-control");
            builder.AddComponentParameter(40, "placeholder", "Enter Notification Subject");
            builder.AddComponentParameter(41, "required", true);
            builder.AddComponentParameter(42, "Value", NewNotification.Subject);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewNotification.Subject = text));
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => NewNotification.Subject));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n\r\n        ");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "mb-3");
            builder.AddMarkupContent(48, "<label for=\"notification-subject\" class=\"form-label\">\r\n                Notification Type\r\n            </label>\r\n            ");
            builder.OpenComponent<GuruInputText>(49);
            builder.AddComponentParameter(50, "id", "notification-type");
            // Shows InputTypeText with no ValueChanged, so the field only displays text and never
            // writes to the model.
            builder.AddComponentParameter(51, "Value", InputTypeText);
            builder.AddComponentParameter(52, "class", "form-control");
            builder.AddComponentParameter(53, "placeholder", "Enter Notification Subject");
            builder.AddComponentParameter(54, "disabled", "true");
            builder.AddComponentParameter(55, "readonly", "true");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n\r\n        ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "mb-3");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "form-check form-switch");
            builder.AddAttribute(61, "style", "padding: 0");
            builder.AddMarkupContent(62, "<label class=\"form-check-label\" for=\"notification-has-template-html\">Html Template</label>\r\n                ");
            builder.OpenElement(63, "input");
            builder.AddAttribute(64, "type", "checkbox");
            builder.AddAttribute(65, "class", "form-check-input");
            builder.AddAttribute(66, "id", "notification-has-template-html");
            builder.AddAttribute(67, "style", "float: right");
            // CreateBinder parses the checkbox change into a bool and stores it in
            // HasTemplateHtml. SetUpdatesAttributeName tells the renderer that the browser updates
            // "checked" itself, which keeps the attribute in step with the element.
            builder.AddAttribute(68, "checked", BindConverter.FormatValue(NewNotification.HasTemplateHtml));
            builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, (bool isChecked) => NewNotification.HasTemplateHtml = isChecked, NewNotification.HasTemplateHtml));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The re-render after a toggle swaps the inputs: checked shows the .txt upload and
            // unchecked shows the Body text area. Switching does not clear the other value, so a
            // typed Body or an earlier SelectedFile stays in place.
            if (NewNotification.HasTemplateHtml)
            {
                builder.OpenComponent<InputFile>(70);
                builder.AddComponentParameter(71, "class", "form-control form-control-sm custom-input-file");
                builder.AddComponentParameter(72, "style", "border-radius: 25px");
                builder.AddComponentParameter(73, "maxfilesize", "262144000");
                builder.AddComponentParameter(74, "accept", ".txt");
                // Each file selection calls HandleFileChange, which replaces SelectedFile.
                builder.AddComponentParameter(75, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileChange));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "mb-3");
                builder.AddMarkupContent(78, "<label for=\"information-description\" class=\"form-label\">\r\n                    Body\r\n                </label>\r\n                ");
                builder.OpenComponent<GuruInputTextArea>(79);
                builder.AddComponentParameter(80, "id", "notification-body");
                builder.AddComponentParameter(81, "style", "height: 20vh; resize: none");
                builder.AddComponentParameter(82, "class", "form-control text-area-input ");
                builder.AddComponentParameter(83, "Value", NewNotification.Body);
                builder.AddComponentParameter(84, "ValueChanged", EventCallback.Factory.Create<string>(this, text => NewNotification.Body = text));
                builder.AddComponentParameter(85, "ValueExpression", (Expression<Func<string>>)(() => NewNotification.Body));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(87, "button");
            // While the modal shows loading, the button becomes a plain button, so clicks during a
            // pending Create do not submit the form again; the label changes with it.
            builder.AddAttribute(88, "type", Instance.IsLoading ? "button" : "submit");
            builder.AddAttribute(89, "form", _formId);
            builder.AddAttribute(90, "class", "btn btn-action-modal");
            builder.AddContent(91, Instance.IsLoading ? "Adding..." : "Add");
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n        ");
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "type", "button");
            builder.AddAttribute(95, "class", "btn btn-cancel-modal");
            // Closes with a null result and leaves NewNotification and SelectedFile as they are.
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Instance.Close(null)));
            builder.AddContent(97, "Close");
            builder.CloseElement();
        }

        private async Task HandleSubmit()
        {
            // The steps run in order: loading on, create, signal the table state, loading off,
            // close. If Create throws, the later steps are skipped and the modal stays open with
            // loading shown.
            Instance.ShowLoading();
            // SelectedFile may be null here when no .txt file was picked or the body was typed
            // instead.
            await _NotificationsApiServices?.Create(NewNotification,SelectedFile);
            // Signalled only after Create completes, so anything subscribed to it can refresh once
            // the new record exists.
            NotificationTableManagementState.NotifyChanged();
            Instance.HideLoading();
            Instance.Close(null);
            StateHasChanged();

        }

        private async Task HandleFileChange(InputFileChangeEventArgs args)
        {

            // Cleared first, so a selection with no .txt file leaves no bytes from an earlier
            // pick.
            SelectedFile = null;

            // GetMultipleFiles throws when more than 10 files are chosen.
            IReadOnlyList<IBrowserFile> selectedfiles = args.GetMultipleFiles(10);


            if (selectedfiles.Any())
            {
                // Each .txt file overwrites SelectedFile, so only the last one is kept. For
                // example, choosing a.txt and b.TXT leaves b's bytes, because ToLower makes its
                // extension match.
                foreach (var file in selectedfiles)
                {
                    var extension = Path.GetExtension(file.Name).ToLower();
                    if (extension == ".txt")
                    {
                          // OpenReadStream throws if the file is larger than this limit, which
                          // matches the value passed as maxfilesize on the input.
                          await using var stream = file.OpenReadStream(maxAllowedSize: 262144000); //250MB                    
                            
                        

                          // The whole file is buffered in memory before ToArray copies it out, so
                          // a file near the limit needs about twice its size in memory.
                          using var memoryStream = new MemoryStream();
                            await stream.CopyToAsync(memoryStream);

                       
                        SelectedFile = memoryStream.ToArray();


                    }
                    else
                    {
                        continue;
                    }
                }
            }

        }


        [Inject]
        private Auth.ClaimsChecker ClaimsChecker { get; set; }
    }
}
