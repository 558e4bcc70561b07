/*
 * Shows the selected bot's settings in a sidebar form, lets permitted users edit them and saves
 * them through the bot API. On initialization it takes the bot from the selected-contact state and
 * works out whether fields are read-only from the external-conversation flag and the "Create Bots"
 * claim. It also loads, or subscribes to, the tenant user list used by the owner picker. The form
 * body comes from helper methods that each open a render region, so their inner sequence numbers
 * can restart at zero. Submitting sends the bot to the update API, writes the returned bot into
 * the shared state and its group's list, and toggles a saving flag that the Save button reads.
 * Dispose detaches the state-change handlers added during initialization.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.Shared.Component.Forms;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components;

public class Information : ComponentBase, IDisposable
{
    [Inject] private ContactBotStateServices SelectedContactStateService { get; set; }
    [Inject] private ContactGroupsStateServices ContactGroupsStateServices { get; set; }
    [Inject] private ExternalConversationState<bool> ExternalConversationState { get; set; }
    [Inject] private UserListStateServices UserListStateServices { get; set; }
    [Inject] private IBotApiServices BotApiServices { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IUserApiServices UserApiServices { get; set; }
    [Inject] private AuthStateServices AuthStateServices { get; set; }
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    /// <summary>
    /// True during an external conversation or when the user lacks "Create Bots". It is set in
    /// OnInitializedAsync and controls the disabled attributes and whether dropdowns replace text
    /// inputs.
    /// </summary>
    private bool _disabled { get; set; }
    private List<User> _users = [];
    /// <summary>
    /// Class suffix appended to several inputs. It starts as "disabled" and is cleared to an empty
    /// string during initialization when editing is allowed.
    /// </summary>
    private string cssDisabled = "disabled";
    /// <summary>
    /// Id given to the EditForm. The Save button is rendered outside the form and uses the HTML
    /// form attribute with this id to submit it.
    /// </summary>
    private string _formId { get; set; }
    /// <summary>
    /// True while the update request is in flight. The Save button reads it to show "Saving..." and
    /// to stop acting as a submit button.
    /// </summary>
    private bool _saving { get; set; }
    private ContactBot _selectedContact;
    /// <summary>
    /// Filled by the reference capture in BuildRenderTree. HandleSubmit calls Show and Hide on it,
    /// so it is only usable after the first render.
    /// </summary>
    private LoadingBar loadingBar { get; set; }
    /// <summary>
    /// The handlers are kept in fields so that Dispose can remove the same delegate instances that
    /// were added. A new lambda would not match and would stay subscribed.
    /// </summary>
    private Action _userListChangedHandler;
    private Action _botChangedHandler;
    [Inject] private IJSRuntime JSRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AutoLoading is false, so the bar appears only when HandleSubmit shows it explicitly.
        builder.OpenComponent<LoadingBar>(0);
        builder.AddAttribute(1, "AutoLoading", false);
        builder.AddComponentReferenceCapture(2, component => loadingBar = (LoadingBar)component);
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "margin-top: 20px; position:relative");
        builder.AddAttribute(5, "class", "height-100");

        builder.OpenComponent<EditForm>(6);
        builder.AddAttribute(7, "Model", _selectedContact);
        builder.AddAttribute(8, "id", _formId);
        builder.AddAttribute(9, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
        // The EditContext argument is ignored and BuildFormContent itself is used as the fragment,
        // so the form body is rebuilt from _selectedContact on every render.
        builder.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();

        // The action row is hidden during an external conversation and whenever the claims check
        // on the two bot permissions fails.
        if (!ExternalConversationState.StateValue && ClaimsChecker.IsAllowed(["Create Bots", "Update Bots"]))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "information-edit-container");
            builder.AddAttribute(13, "style", "margin-bottom:35px;");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flex-3");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "style", "width: 100%; cursor: " + (_saving ? "not-allowed" : "pointer"));
            // While saving, the button becomes type button, so further clicks do not resubmit the
            // form. The cursor style signals the same state.
            builder.AddAttribute(18, "type", _saving ? "button" : "submit");
            builder.AddAttribute(19, "class", "btn btn-main");
            // The button sits outside the EditForm element, so this attribute is what links it to
            // the form through _formId.
            builder.AddAttribute(20, "form", _formId);
            builder.AddContent(21, _saving ? "Saving..." : "Save");
            builder.CloseElement();
            builder.CloseElement();

            // Deleting needs the narrower "Create Bots" check, in addition to the row's own
            // condition.
            if (ClaimsChecker.IsAllowed(["Create Bots"]))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "flex-1 icon");
                builder.OpenElement(24, "i");
                builder.AddAttribute(25, "class", "bx bxs-trash delete-icon");
                // The lambda reads _selectedContact when the click happens, so it deletes
                // whichever bot is current at that moment.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteBot(_selectedContact.Id)));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The name field is always disabled, with a fixed class. The other fields follow _disabled and
    /// cssDisabled.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-3");
        builder.AddMarkupContent(2, "<label for=\"information-name\" class=\"form-label\">Bot Name</label>");
        AddTextInput(builder, 3, "information-name", "form-control disabled", true, null,
            _selectedContact.Name, value => _selectedContact.Name = value, () => _selectedContact.Name);
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "mb-3");
        builder.AddMarkupContent(6, "<label for=\"information-knowledge\" class=\"form-label\">Knowledge Area</label>");
        // The "generic" data-validate value is passed here and on the description, but not on the
        // name or owner inputs.
        AddTextInput(builder, 7, "information-knowledge", "form-control  " + cssDisabled, _disabled, "generic",
            _selectedContact.Knowledges, value => _selectedContact.Knowledges = value, () => _selectedContact.Knowledges);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "mb-3");
        builder.AddMarkupContent(10, "<label for=\"information-knowledge\" class=\"form-label\">Bot Owner</label>");
        // The dropdown is used only when editing is allowed and users are loaded. Otherwise a text
        // input is shown, for example while the tenant user list is still being fetched, until
        // UpdateUserList triggers a re-render.
        if (!_disabled && _users.Any())
        {
            // Each option's value is the user's email and its text is "Name (Email)", so Owner
            // ends up holding an email address.
            AddSelect(builder, 11, "Owner", _selectedContact.Owner, value => _selectedContact.Owner = value,
                _users.Select(user => (user.Email, $"{user.Name} ({user.Email})")));
        }
        else
        {
            AddTextInput(builder, 12, "information-owners", "form-control  " + cssDisabled, _disabled, null,
                _selectedContact.Owner, value => _selectedContact.Owner = value, () => _selectedContact.Owner);
        }
        builder.CloseElement();

        // The document limits are shown only to holders of "Create Bots".
        if (ClaimsChecker.IsAllowed(["Create Bots"]))
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");
            // Only the per-document size receives an upper bound (50). All three fields get a
            // lower bound of 0 inside AddNumberField.
            AddNumberField(builder, 15, "addbot-maxSize", "Document Size Limit (MB):",
                _selectedContact.MaxSizeDocument, value => _selectedContact.MaxSizeDocument = value, 50);
            AddNumberField(builder, 16, "addbot-maxDocumentsCount", "Max Documents for Upload:",
                _selectedContact.MaxDocumentCount, value => _selectedContact.MaxDocumentCount = value);
            AddNumberField(builder, 17, "addbot-TotalSizeDocumentsSize", "Total Size Documents Limit (MB):",
                _selectedContact.TotalSizeLimitDocuments, value => _selectedContact.TotalSizeLimitDocuments = value);
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "mb-3");
        builder.AddMarkupContent(20, "<label for=\"information-knowledge\" class=\"form-label\">Bot Model</label>");
        if (!_disabled)
        {
            // Options come from StaticConfiguration.ModelTypes, and each string is used as both
            // the value and the text.
            AddSelect(builder, 21, "Model", _selectedContact.ModelName, value => _selectedContact.ModelName = value,
                StaticConfiguration.ModelTypes.Select(modelType => (modelType, modelType)));
        }
        else
        {
            AddTextInput(builder, 22, "information-models", "form-control  " + cssDisabled, _disabled, null,
                _selectedContact.ModelName, value => _selectedContact.ModelName = value, () => _selectedContact.ModelName);
        }
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "mb-3");
        builder.AddMarkupContent(25, "<label for=\"information-description\" class=\"form-label\">Description</label>");
        builder.OpenComponent<GuruInputTextArea>(26);
        builder.AddAttribute(27, "id", "information-description");
        builder.AddAttribute(28, "style", "height: 10vh; resize: none");
        builder.AddAttribute(29, "class", "form-control text-area-input  " + cssDisabled);
        builder.AddAttribute(30, "disabled", _disabled);
        builder.AddAttribute(31, "data-validate", "generic");
        builder.AddAttribute(32, "Value", _selectedContact.Description);
        builder.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedContact.Description = value));
        builder.AddAttribute(34, "ValueExpression", (Expression<Func<string>>)(() => _selectedContact.Description));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "mb-3");
        // Creativity runs from 0, labelled "Precise", to 10, labelled "Creative". Each change
        // writes the integer straight into AccuracyLevel.
        builder.OpenComponent<RangePicker>(37);
        builder.AddAttribute(38, "Id", "information-accuracy");
        builder.AddAttribute(39, "MinValue", 0);
        builder.AddAttribute(40, "MinValueText", "Precise");
        builder.AddAttribute(41, "MaxValueText", "Creative");
        builder.AddAttribute(42, "MaxValue", 10);
        builder.AddAttribute(43, "Label", "Creativity");
        builder.AddAttribute(44, "Name", "AccuracyLevel");
        builder.AddAttribute(45, "CurrentValue", _selectedContact.AccuracyLevel);
        builder.AddAttribute(46, "Disabled", _disabled);
        builder.AddAttribute(47, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _selectedContact.AccuracyLevel = value));
        builder.CloseComponent();
        builder.CloseElement();

        // Each switch takes its disabled state from _disabled inside AddSwitch and writes back
        // through its setter.
        AddSwitch(builder, 48, "information-knowledge-base", "Respond only based on knowledge bases",
            _selectedContact.KnowledgeBaseResponse, value => _selectedContact.KnowledgeBaseResponse = value);
        AddSwitch(builder, 49, "addbot-knowledge-base", "Summarize by each relevant source",
            _selectedContact.SummarizeBySource, value => _selectedContact.SummarizeBySource = value);
        AddSwitch(builder, 50, "information-response-source", "Specify the source of the responses.",
            _selectedContact.ResponseSource, value => _selectedContact.ResponseSource = value);
        AddSwitch(builder, 51, "information-block-private", "Privacy Sentinel",
            _selectedContact.BlockPrivateData, value => _selectedContact.BlockPrivateData = value);
    }

    /// <summary>
    /// Opening a region at the caller's sequence scopes the inner numbers 0 to 7, so they do not
    /// clash with the caller's numbering. Value, ValueChanged and ValueExpression form the two-way
    /// binding triple that input components expect. data-validate is emitted only when validate is
    /// not null.
    /// </summary>
    private void AddTextInput(RenderTreeBuilder builder, int sequence, string id, string cssClass, bool disabled, string validate,
        string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<GuruInputText>(0);
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "disabled", disabled);
        if (validate is not null) builder.AddAttribute(4, "data-validate", validate);
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a string MudSelect whose ValueChanged calls setValue. Items are (value, display
    /// text) pairs.
    /// </summary>
    private void AddSelect(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<string> setValue,
        IEnumerable<(string Value, string Text)> items)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        // The items sequence is enumerated inside the fragment, so a lazy Select over _users runs
        // again on each render of the dropdown content.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(itemsBuilder =>
        {
            foreach (var item in items)
            {
                // Every item reuses sequences 5 to 9 inside the loop, which is allowed because the
                // same code position produces them.
                itemsBuilder.OpenComponent<MudSelectItem<string>>(5);
                itemsBuilder.AddAttribute(6, "class", "dropdown-item");
                itemsBuilder.AddAttribute(7, "Value", item.Value);
                itemsBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(9, item.Text)));
                itemsBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a MudNumericField with a minimum of 0. When max is null, the Max attribute is left out
    /// and the component's own default applies.
    /// </summary>
    private void AddNumberField(RenderTreeBuilder builder, int sequence, string id, string label, int value, Action<int> setValue, int? max = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-4 mb-3");
        builder.AddMarkupContent(2, $"<label for=\"{id}\" class=\"form-label\">{label}</label>");
        builder.OpenComponent<MudNumericField<int>>(3);
        builder.AddAttribute(4, "Variant", Variant.Filled);
        builder.AddAttribute(5, "Min", 0);
        if (max.HasValue) builder.AddAttribute(6, "Max", max.Value);
        builder.AddAttribute(7, "Value", value);
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds a plain checkbox by hand. The checked attribute comes from BindConverter, and
    /// CreateBinder parses the change event back into a bool and passes it to setValue.
    /// </summary>
    private void AddSwitch(RenderTreeBuilder builder, int sequence, string id, string label, bool value, Action<bool> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "form-check form-switch");
        builder.AddAttribute(4, "style", "padding: 0");
        builder.AddMarkupContent(5, $"<label class=\"form-check-label\" for=\"{id}\">{label}</label>");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "checkbox");
        builder.AddAttribute(8, "class", "form-check-input");
        builder.AddAttribute(9, "id", id);
        builder.AddAttribute(10, "style", "float: right");
        builder.AddAttribute(11, "disabled", _disabled);
        builder.AddAttribute(12, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        // This marks "checked" as updated by the browser, so the renderer keeps its stored value
        // in step with user clicks.
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        _selectedContact = SelectedContactStateService.Bot;
        _formId = $"form-information-{_selectedContact.Id}";
        // Example: a user holding only "Update Bots" outside an external conversation gets
        // _disabled true, sees read-only fields, and still sees the Save button from
        // BuildRenderTree.
        _disabled = ExternalConversationState.StateValue || !ClaimsChecker.IsAllowed(["Create Bots"]);

        if (!_disabled) cssDisabled = "";

        // Reuses a list already held by the shared service so the owner dropdown can render at
        // once.
        if (UserListStateServices.UserList is not null && _users != UserListStateServices.UserList)
        {
            _users = UserListStateServices.UserList;
        }

        // During an external conversation the user list is neither fetched nor subscribed to.
        if (!ExternalConversationState.StateValue)
        {
            // When no users are held yet, the handler is attached before the fetch result is
            // stored in the shared service. _userListChangedHandler is assigned only on this path.
            if (UserListStateServices.UserList is null || !UserListStateServices.UserList.Any())
            {
                _userListChangedHandler = async () => await UpdateUserList();
                UserListStateServices.OnStateChanged += _userListChangedHandler;
                UserListStateServices.UserList = await UserApiServices.GetByTenant();
            }
            else
            {
                await UpdateUserList();
            }
        }

        // This subscription is made on every path, so Dispose always has a matching handler to
        // remove.
        _botChangedHandler = async () => await Update();
        SelectedContactStateService.OnStateChanged += _botChangedHandler;
        // InvokeAsync runs StateHasChanged on the renderer's synchronization context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Replaces the local bot only when the selected id differs. A notification for the same bot
    /// therefore keeps unsaved edits bound to the form. _formId is rebuilt from the new id so the
    /// Save button targets the re-rendered form.
    /// </summary>
    private async Task Update()
    {
        if (_selectedContact.Id != SelectedContactStateService.Bot.Id)
        {
            _selectedContact = SelectedContactStateService.Bot;
            _formId = $"form-{SelectedContactStateService.Bot.Id}";
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// The comparison is by reference, so a new list instance with the same contents still triggers
    /// a re-render.
    /// </summary>
    private async Task UpdateUserList()
    {
        if (UserListStateServices.UserList is not null && _users != UserListStateServices.UserList)
        {
            _users = UserListStateServices.UserList;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Removal is delegated to the group state service, and then the browser navigates to the bots
    /// list route.
    /// </summary>
    private async Task DeleteBot(Guid botId)
    {
        await ContactGroupsStateServices.DeleteBot(botId);
        NavigationManager.NavigateTo("/ChatBots");
    }

    /// <summary>
    /// Runs on form submit. It returns early during an external conversation and does nothing when
    /// no bot is selected.
    /// </summary>
    private async Task HandleSubmit()
    {
        if (ExternalConversationState.StateValue) return;
        if (_selectedContact is not null)
        {
            // The loading bar and the saving flag are rendered before the await, so the button
            // changes to "Saving..." while the request runs.
            loadingBar.Show();
            _saving = true;
            StateHasChanged();
            var result = await BotApiServices.Update(_selectedContact);
            // The bot returned by the API becomes the shared selection, and the form is rebound to
            // that same instance.
            SelectedContactStateService.Bot = result;
            _selectedContact = SelectedContactStateService.Bot;

            // Finds the bot's group by GroupId and replaces the entry at the bot's index, so lists
            // built from ContactListGroup show the saved values.
            var group = ContactGroupsStateServices.ContactListGroup.FirstOrDefault(x => x.Id == result.GroupId);
            var botIndex = group.ContactBots.FindIndex(x => x.Id == result.Id);
            group.ContactBots[botIndex] = result;

            loadingBar.Hide();
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Removes both handlers so that the shared state services stop calling into this component
    /// after it leaves the page.
    /// </summary>
    public void Dispose()
    {
        UserListStateServices.OnStateChanged -= _userListChangedHandler;
        SelectedContactStateService.OnStateChanged -= _botChangedHandler;
    }
}
