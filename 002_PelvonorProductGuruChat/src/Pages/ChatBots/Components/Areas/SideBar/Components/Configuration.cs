/*
 * Renders a sidebar panel for editing the selected bot's settings and saves them through the bot
 * API. On initialization it reads the bot from the shared contact-bot state, derives a per-bot
 * form id, and maps the bot's stored plugin dictionary onto the local plugin list. It then
 * subscribes to that state's change event so that a newly selected bot reloads the panel. Form
 * inputs write into the _selectedContact object. The Save button sits outside the EditForm and
 * submits it through the form id, and HandleSubmit rebuilds the plugin dictionary before choosing
 * an update call by the user's claims. Which controls appear or can be edited is decided on each
 * render by ClaimsChecker and an email list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components
{
    public class Configuration : ComponentBase
    {
        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer's diff can match frames
        /// between renders. Any new frame needs its own constant number, and the loop below reuses
        /// 2 for each of its ten skeletons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "height-100 information-container");
            // While IsLoading is true, ten placeholder skeletons are drawn above the form, but the
            // form itself still renders after them.
            if (IsLoading)
            {
                for (var i = 0; i < 10; i++)
                {
                    builder.OpenComponent<Pelvonor.Product.Guru.Chat.Shared.Component.LoadingSkeleton>(2);
                    builder.CloseComponent();
                }
            }
            // The Prompt Engineering toggle appears only when the signed-in user's email is in the
            // configured Allowed collection; this lookup runs on every render.
            if (Pelvonor.Product.Guru.Chat.Global.Configurations.Allowed.Contains(AuthStateServices.GetAuthenticatedUser().Email))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "margin-top: 15px; margin-bottom: 15px; display: flex; justify-content: space-between; align-items: center");
                builder.AddMarkupContent(5, "<h5 class=\"font-size-13 text-white mb-0 default-Font\" style=\"margin-right: 10px;\">Prompt Engineering</h5>");
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "style", "display: flex; align-items: center; border-bottom: 1px dotted");
                builder.AddAttribute(8, "class", "pointer");
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowPromptEngineering));
                builder.AddMarkupContent(10, "<h6 class=\"font-size-13 text-white mb-0 \" style=\"margin-right: 10px;\">Advance View</h6><i class=\"bx bxs-cog\"></i>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // EditForm takes the bot as its model and passes the id through to its form element.
            // OnSubmit calls HandleSubmit directly, without waiting for validation to pass.
            builder.OpenComponent<EditForm>(11);
            builder.AddComponentParameter(12, "Model", _selectedContact);
            builder.AddComponentParameter(13, "id", _formId);
            builder.AddComponentParameter(14, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The EditContext argument is ignored; the lambda returns BuildFormContent as a plain
            // RenderFragment.
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            // The Save button is shown under the same claim names that HandleSubmit's two update
            // branches check.
            if (ClaimsChecker.IsAllowed("Create Bots", "Update Bots", "Supplementary Instructions"))
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "information-edit-container");
                builder.OpenElement(18, "button");
                // _saving switches the cursor to not-allowed, blanks the type attribute and
                // changes the label to Saving... until HandleSubmit resets it.
                builder.AddAttribute(19, "style", "width: 100%; cursor: " + (_saving ? "not-allowed" : "pointer"));
                builder.AddAttribute(20, "type", _saving ? "" : "submit");
                builder.AddAttribute(21, "class", "btn btn-main");
                // The form attribute ties this button, which sits outside the EditForm, to the
                // form whose id is _formId, so both must read the same value.
                builder.AddAttribute(22, "form", _formId);
                builder.AddContent(23, _saving ? "Saving..." : "Save");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the EditForm body. The switches, the greeting controls and the plugin picker
        /// appear only when the 'Create Bots'/'Update Bots' check passes. The supplementary
        /// instructions box is always shown, and only its readonly flag depends on claims.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            if (ClaimsChecker.IsAllowed("Create Bots", "Update Bots"))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "mb-3");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "form-check form-switch");
                builder.AddAttribute(4, "style", "padding: 0");
                builder.AddMarkupContent(5, "<label class=\"form-check-label\" for=\"config-embeded-bot\">Embeded Bot</label>");
                builder.OpenElement(6, "input");
                builder.AddAttribute(7, "type", "checkbox");
                builder.AddAttribute(8, "class", "form-check-input");
                builder.AddAttribute(9, "id", "config-embeded-bot");
                builder.AddAttribute(10, "checked", _selectedContact.Embeded);
                builder.AddAttribute(11, "style", "float: right");
                // Toggling calls HandleChangeStatus, which also sets or clears EmbededUrl. The
                // switch is disabled without 'Create Bots' even though the section itself is
                // visible.
                builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeStatus));
                builder.AddAttribute(13, "disabled", !ClaimsChecker.IsAllowed("Create Bots"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "mb-3");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "form-check form-switch");
                builder.AddAttribute(18, "style", "padding: 0");
                builder.AddMarkupContent(19, "<label class=\"form-check-label\" for=\"config-Allow-Anonymous\">Allow Anonymous</label>");
                builder.OpenElement(20, "input");
                builder.AddAttribute(21, "type", "checkbox");
                builder.AddAttribute(22, "class", "form-check-input");
                builder.AddAttribute(23, "id", "config-Allow-Anonymous");
                builder.AddAttribute(24, "style", "float: right");
                // Two handlers write AllowAnonymous. A checkbox click fires input before change,
                // so the oninput flip runs first and the onchange binder then assigns the
                // checkbox's actual state, leaving the field equal to what is shown.
                builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeAllowAnonymous));
                builder.AddAttribute(26, "disabled", !ClaimsChecker.IsAllowed("Create Bots"));
                builder.AddAttribute(27, "checked", BindConverter.FormatValue(_selectedContact.AllowAnonymous));
                builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, (bool __value) => _selectedContact.AllowAnonymous = __value, _selectedContact.AllowAnonymous));
                // Tells the renderer that the onchange binding updates 'checked'; this is the
                // standard pairing for two-way checkbox binding.
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The URL row exists only while Embeded is true. HandleChangeStatus fills
                // EmbededUrl in the same event, so the URL is already set when the row first
                // appears.
                if (_selectedContact.Embeded)
                {
                    builder.AddMarkupContent(29, "<label for=\"config-embeded-url\" class=\"form-label\">Embeded Url</label>");
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "mb-3  input-group");
                    builder.OpenComponent<Pelvonor.Product.Guru.Chat.Shared.Component.Forms.GuruInputText>(32);
                    builder.AddComponentParameter(33, "id", "config-embeded-url");
                    builder.AddComponentParameter(34, "class", "form-control form-control-sm disabled");
                    // The URL field is disabled, so its value changes only through
                    // HandleChangeStatus.
                    builder.AddComponentParameter(35, "disabled", true);
                    builder.AddComponentParameter(36, "Value", _selectedContact.EmbededUrl);
                    builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => _selectedContact.EmbededUrl = __value));
                    builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => _selectedContact.EmbededUrl));
                    builder.CloseComponent();
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "input-group-append");
                    builder.OpenElement(41, "button");
                    builder.AddAttribute(42, "class", "btn btn-sm btn-outline-dark");
                    builder.AddAttribute(43, "type", "button");
                    // Copies the URL with the browser's navigator.clipboard.writeText.
                    builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCopyUrl));
                    builder.AddMarkupContent(45, "<i class=\"bx bxs-copy\" style=\"Color:#747480\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "mb-3");
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "form-check form-switch");
                builder.AddAttribute(50, "style", "padding: 0");
                builder.AddMarkupContent(51, "<label class=\"form-check-label\" for=\"config-greeting-bot\">Greeting</label>");
                builder.OpenElement(52, "input");
                builder.AddAttribute(53, "type", "checkbox");
                builder.AddAttribute(54, "class", "form-check-input");
                builder.AddAttribute(55, "id", "config-greeting-bot");
                builder.AddAttribute(56, "style", "float: right");
                builder.AddAttribute(57, "disabled", !ClaimsChecker.IsAllowed("Create Bots", "Update Bots"));
                builder.AddAttribute(58, "checked", BindConverter.FormatValue(_selectedContact.GreetingEnabled));
                builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, (bool __value) => _selectedContact.GreetingEnabled = __value, _selectedContact.GreetingEnabled));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The message box renders only while the greeting switch is on. Switching it off
                // hides the box but leaves GreetingMessage as it was.
                if (_selectedContact.GreetingEnabled)
                {
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "mb-3");
                    builder.AddMarkupContent(62, "<label for=\"config-greeting-message\" class=\"form-label\">Greeting Message</label>");
                    builder.OpenComponent<Pelvonor.Product.Guru.Chat.Shared.Component.Forms.GuruInputTextArea>(63);
                    builder.AddComponentParameter(64, "id", "config-greeting-message");
                    builder.AddComponentParameter(65, "style", "height: 10vh; resize: none");
                    builder.AddComponentParameter(66, "class", "form-control text-area-input");
                    builder.AddComponentParameter(67, "data-validate", "generic");
                    builder.AddComponentParameter(68, "readonly", !ClaimsChecker.IsAllowed("Create Bots", "Update Bots"));
                    builder.AddComponentParameter(69, "Value", _selectedContact.GreetingMessage);
                    builder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => _selectedContact.GreetingMessage = __value));
                    builder.AddComponentParameter(71, "ValueExpression", (Expression<Func<string>>)(() => _selectedContact.GreetingMessage));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "mb-3");
            builder.AddMarkupContent(74, "<label for=\"config-embeded-prompt\" class=\"form-label\">Supplementary instructions</label>");
            builder.OpenComponent<Pelvonor.Product.Guru.Chat.Shared.Component.Forms.GuruInputTextArea>(75);
            builder.AddComponentParameter(76, "id", "config-embeded-prompt");
            builder.AddComponentParameter(77, "style", "height: 15vh; resize: none");
            builder.AddComponentParameter(78, "class", "form-control text-area-input");
            builder.AddComponentParameter(79, "data-validate", "generic");
            // Everyone sees this box, but it is readonly unless the three claim names pass; the
            // same names gate the Save button.
            builder.AddComponentParameter(80, "readonly", !ClaimsChecker.IsAllowed("Create Bots", "Update Bots", "Supplementary Instructions"));
            builder.AddComponentParameter(81, "Value", _selectedContact.AppendPrompt);
            builder.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => _selectedContact.AppendPrompt = __value));
            builder.AddComponentParameter(83, "ValueExpression", (Expression<Func<string>>)(() => _selectedContact.AppendPrompt));
            builder.CloseComponent();
            builder.CloseElement();

            if (ClaimsChecker.IsAllowed("Create Bots", "Update Bots"))
            {
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "mb-3");
                // The items are the _plugins instances themselves. Plugin defines no equality
                // members, so a selection matches an item only when _selectedPlugins holds those
                // same references, which HandleSelectedPlugins arranges.
                builder.OpenComponent<MudSelect<Plugin>>(86);
                builder.AddComponentParameter(87, "Label", "Plugins");
                builder.AddComponentParameter(88, "MultiSelection", true);
                builder.AddComponentParameter(89, "MultiSelectionTextFunc", (Func<List<string>, string>)GetMultiSelectionText);
                builder.AddComponentParameter(90, "Disabled", !ClaimsChecker.IsAllowed("Create Bots"));
                builder.AddComponentParameter(91, "SelectedValues", _selectedPlugins);
                // Replaces the selection with the set MudSelect reports. The selection becomes the
                // bot's Plugins dictionary only when HandleSubmit runs.
                builder.AddComponentParameter(92, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<Plugin>>(this, (IEnumerable<Plugin> __value) => _selectedPlugins = __value));
                builder.AddComponentParameter(93, "ChildContent", (RenderFragment)(itemsBuilder =>
                {
                    foreach (var item in _plugins)
                    {
                        itemsBuilder.OpenComponent<MudSelectItem<Plugin>>(94);
                        itemsBuilder.AddComponentParameter(95, "Value", item);
                        itemsBuilder.AddComponentParameter(96, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(97, item.Name)));
                        itemsBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        [Inject]
        private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }
        [Inject]
        private Pelvonor.Product.Guru.Chat.ApiServices.IBotApiServices BotApi { get; set; }
        [Inject]
        private Pelvonor.Product.Guru.Chat.StateServices.ContactBots.ContactBotStateServices SelectedContactState { get; set; }
        [Inject]
        private Microsoft.Extensions.Configuration.IConfiguration Configuration_ { get; set; }

        /// <summary>
        /// The bot being edited, read from SelectedContactState in OnInitializedAsync and again on
        /// each state change. Every form input reads and writes its members.
        /// </summary>
        private Pelvonor.Product.Guru.Domain.ContactBot _selectedContact;

        private bool IsLoading { get; set; }

        private bool EmbededBot { get; set; }

        private bool _isSubscribed { get; set; }
        private bool _saving { get; set; }
        /// <summary>
        /// Holds "config" until OnInitializedAsync replaces it with form-config-{bot Id}; for a bot
        /// whose Id is 7 the value is form-config-7. Both the EditForm id and the Save button's
        /// form attribute read it.
        /// </summary>
        private string _formId { get; set; } = $"config";

        /// <summary>
        /// A selectable plugin, compared by reference because it defines no equality members.
        /// </summary>
        private class Plugin
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// The catalogue shown in the plugin dropdown. Its Id and Name pairs are what HandleSubmit
        /// stores in the bot's Plugins dictionary.
        /// </summary>
        private List<Plugin> _plugins { get; set; } = new List<Plugin>()
        {
            new Plugin() { Id = new Guid("53d36f7c-7f99-4eb9-a774-2f8e2e011e81"), Name = "Document Compare" },
            new Plugin() { Id = new Guid("8df5f2d1-7036-49f2-9a8d-ff63b7c34f32"), Name = "e-Invoices" }
        };

        /// <summary>
        /// The current dropdown selection. It is a HashSet, so a repeated Plugin reference is kept
        /// only once.
        /// </summary>
        private IEnumerable<Plugin> _selectedPlugins { get; set; } = new HashSet<Plugin>();
        private IEnumerable<Plugin> _selectedOptions { get; set; } = new HashSet<Plugin>();


        [Inject]
        private Pelvonor.Product.Guru.Chat.StateServices.Prompting.BotPromptEngineeringViewStateService BotPromptEngineeringViewStateService { get; set; }


        protected override async Task OnInitializedAsync()
        {
            // This must run first, because the form id and the plugin mapping below both read
            // _selectedContact.
            _selectedContact = SelectedContactState.Bot;
            _formId = $"form-config-{_selectedContact.Id}";
            _selectedPlugins = HandleSelectedPlugins();

            // The handler reloads the bot whenever the shared state raises OnStateChanged.
            if (!_isSubscribed)
            {
                SelectedContactState.OnStateChanged += async () => await Update();
            }
        }

        /// <summary>
        /// Returns false for a null bot or one with Embeded off, and true otherwise.
        /// </summary>
        private bool HandleShowEmbededUrl()
        {
            if (_selectedContact is null || !_selectedContact.Embeded)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// args.Value is cast to bool, so the handler expects the checkbox's change payload.
        /// Turning the switch on builds the URL from the EmbeddedBaseUrl setting: base B and Id 7
        /// give B/Conversation/7. Turning it off sets the URL to null.
        /// </summary>
        private async Task HandleChangeStatus(ChangeEventArgs args)
        {
            _selectedContact.Embeded = (bool)args.Value;

            if (_selectedContact.Embeded)
            {
                _selectedContact.EmbededUrl = $"{Configuration_["EmbeddedBaseUrl"]}/Conversation/{_selectedContact.Id}";
            }
            else
            {
                _selectedContact.EmbededUrl = null;
            }

        }

        /// <summary>
        /// Turns the selection into an Id-to-Name dictionary, so selecting both catalogue entries
        /// yields two entries keyed by their GUIDs. TryAdd keeps the first name if an Id repeats.
        /// </summary>
        private async Task HandleSubmit()
        {
            _saving = true;


            Dictionary<Guid, string> dict = new Dictionary<Guid, string>();

            foreach (Plugin p in _selectedPlugins)
            {
                dict.TryAdd(p.Id, p.Name);
            }
            _selectedContact.Plugins = dict;

            // Users passing the create/update check save the whole bot. Otherwise, users with the
            // supplementary instructions claim use the narrower call, and users with neither save
            // nothing. In both save paths, the returned bot replaces SelectedContactState.Bot.
            if (ClaimsChecker.IsAllowed("Create Bots", "Update Bots"))
            {
                SelectedContactState.Bot = await BotApi.Update(_selectedContact);
            }
            else if (ClaimsChecker.IsAllowed("Supplementary Instructions"))
            {
                SelectedContactState.Bot = await BotApi.UpdateSupplementaryInstructions(_selectedContact);
            }


            _saving = false;
        }

        /// <summary>
        /// Handles the state's change event by reloading the bot and its plugin selection. It
        /// requests a render through InvokeAsync because the event may be raised outside the
        /// component's dispatcher.
        /// </summary>
        private async Task Update()
        {
            _selectedContact = SelectedContactState.Bot;
            _selectedPlugins = HandleSelectedPlugins();

            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleCopyUrl()
        {
            await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", _selectedContact.EmbededUrl);
        }

        /// <summary>
        /// Builds the dropdown summary: 1 gives '1 plugin has been selected' and 3 gives '3 plugins
        /// have been selected'. A count of 0 also takes the singular form.
        /// </summary>
        private string GetMultiSelectionText(List<string> selectedValues)
        {
            return $"{selectedValues.Count()} plugin{((selectedValues.Count() > 1) ? "s have" : " has")} been selected";
        }

        /// <summary>
        /// Maps each stored Id to the matching _plugins instance so the dropdown shows it as
        /// selected. An Id not in the catalogue becomes a new Plugin carrying the stored name. A
        /// null or empty Plugins dictionary yields an empty set.
        /// </summary>
        private HashSet<Plugin> HandleSelectedPlugins()
        {
            if (_selectedContact.Plugins is null || !_selectedContact.Plugins.Any())
            {
                return new HashSet<Plugin>();
            }

            return _selectedContact.Plugins.Select(x => _plugins.FirstOrDefault(p => p.Id == x.Key) ?? new Plugin()
            {
                Id = x.Key,
                Name = x.Value,
            }).ToHashSet();
        }

        /// <summary>
        /// Flips AllowAnonymous on the oninput event; a null bot leaves everything unchanged.
        /// </summary>
        public async Task HandleChangeAllowAnonymous()
        {
            if (_selectedContact is not null)
            {
                _selectedContact.AllowAnonymous = !_selectedContact.AllowAnonymous;
            }
        }

        /// <summary>
        /// Toggles the prompt engineering view flag held in its state service, then calls the
        /// page's CloseSideBar script function.
        /// </summary>
        private async void HandleShowPromptEngineering()
        {
            BotPromptEngineeringViewStateService.Show = !BotPromptEngineeringViewStateService.Show;
            await JSRuntime.InvokeVoidAsync("CloseSideBar");
        }

        [Inject]
        private Pelvonor.Product.Guru.Chat.Auth.AuthStateServices AuthStateServices { get; set; }

        /// <summary>
        /// Evaluates the claim names checked throughout rendering and in HandleSubmit.
        /// </summary>
        [Inject]
        private Pelvonor.Product.Guru.Chat.Auth.ClaimsChecker ClaimsChecker { get; set; }
    }
}
