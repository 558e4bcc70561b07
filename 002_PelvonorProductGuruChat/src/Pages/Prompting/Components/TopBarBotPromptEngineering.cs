/*
 * Renders the top bar of the bot prompt engineering view: an avatar with the first letter of the
 * current bot's name, the name with its Knowledges text, an optional close button and a row of
 * Save buttons from the Buttons parameter. The bot data comes from the inherited
 * ContactBotStateServices. OnInitializedAsync subscribes to its OnStateChanged so a bot change
 * re-renders the bar, and Dispose unsubscribes. The close button toggles the inherited
 * BotPromptEngineeringViewStateService.Show and RightBarOpenCloseBtnStateServices.StateValue.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Models.Component;
using Pelvonor.Product.Guru.Chat.Pages.Prompting.BaseStateServices;
using Pelvonor.Product.Guru.Chat.StateServices;

namespace Pelvonor.Product.Guru.Chat.Pages.Prompting.Components
{
    public class TopBarBotPromptEngineering : PromptingBaseStateServices, IDisposable
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "p-3 p-lg-4 user-chat-topbar");
            __builder.AddAttribute(2, "style", "padding: 15px 24px; position:relative ; z-index:1;");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "row align-items-center");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "col-sm-8 col-8");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "d-flex align-items-center");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "flex-grow-1 overflow-hidden");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "d-flex align-items-center");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "flex-shrink-0 chat-user-img online user-own-img align-self-center me-3 ms-0");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "id", "avatar");
            __builder.AddAttribute(17, "class", "avatar-xs");
            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "class", "avatar-title rounded-circle text-uppercase text-black");
            __builder.OpenElement(20, "span");
            __builder.AddAttribute(21, "class", "username");
            // Substring(0, 1) throws on an empty Name, so a Bot with a non-empty Name must be set
            // before rendering; for example, a Name of assistant gives a, which the text-uppercase
            // class displays as A.
            __builder.AddContent(22, ContactBotStateServices.Bot.Name.Substring(0, 1));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n                        ");
            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "flex-grow-1 overflow-hidden");
            __builder.OpenElement(26, "h6");
            __builder.AddAttribute(27, "class", "text-truncate mb-0 font-size-18");
            __builder.OpenElement(28, "a");
            __builder.AddAttribute(29, "class", "user-profile-show text-reset");
            __builder.AddContent(30, ContactBotStateServices.Bot.Name);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\r\n                            ");
            __builder.OpenElement(32, "span");
            __builder.AddAttribute(33, "class");
            __builder.AddAttribute(34, "style", "color: #a49fa2;font-size:12px;font-weight: 600;");
            __builder.AddContent(35, ContactBotStateServices.Bot.Knowledges);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The close button appears only when ExternalConversation.StateValue is false;
            // otherwise the bot column is followed directly by the buttons column.
            if (!ExternalConversation.StateValue)
            {
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "col-sm-4 col-4");
                __builder.OpenElement(38, "ul");
                __builder.AddAttribute(39, "class", "list-inline user-chat-nav text-end mb-0");
                __builder.OpenElement(40, "button");
                __builder.AddAttribute(41, "type", "button");
                __builder.AddAttribute(42, "class", "btn px-0");
                // Absolutely positioned against the outer top-bar div, whose inline style sets
                // position: relative, so the icon sits at that div's top-right corner whatever the
                // column layout.
                __builder.AddAttribute(43, "style", "position: absolute; right: 25px; top: 5px");
                __builder.AddAttribute(44, "title", "close");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(45, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, (Action)(() => GoBack())));
                __builder.AddMarkupContent(46, "<i type=\"solid\" class=\"bx bx-x-circle\" style=\"color: white;font-size:24px;margin-top: 5px;\"></i>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // This col-12 div wraps below the bot row, and each button floats right, so with
            // several entries the first one ends up rightmost.
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "col-12");

            if (this.Buttons != null && this.Buttons.Any())
            {
                // Each pass gets its own item, so every onclick closure calls its own entry's
                // Handler; sequence numbers 49 to 56 repeat per button, as Blazor expects for loop
                // output.
                foreach (BtnOptions item in this.Buttons)
                {
                    __builder.OpenElement(49, "button");
                    __builder.AddAttribute(50, "type", "button");
                    __builder.AddAttribute(51, "class", "btn btn-main");
                    __builder.AddAttribute(52, "style", "float: right");
                    __builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Func<Task>)(async () => { await this.InvokeAsync(item.Handler); })));
                    __builder.OpenElement(54, "i");
                    __builder.AddAttribute(55, "class", "mdi mdi-" + item.Icon);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(56, " Save\r\n                    ");
                    __builder.CloseElement();
                }
            }
            // Closes the buttons column, the row and the outer div; the close-button column is
            // closed inside its own if block, so the nesting stays balanced either way.
            __builder.CloseElement(); // end div
            __builder.CloseElement(); // end div
            __builder.CloseElement(); // end div
        }

        #region Properties

        [Parameter]
        public List<BtnOptions> Buttons { get; set; }

        #endregion


        #region Life Cycle Region
        protected async override Task OnInitializedAsync()
        {
            // Pairs with the -= in Dispose; without it the state service would keep a reference to
            // this component and keep calling UpdateTopBar after disposal.
            ContactBotStateServices.OnStateChanged += UpdateTopBar;
        }
        #endregion

        #region Events
        void UpdateTopBar()
        {
            Console.WriteLine("UpdateBotPromptTopBar");
            // OnStateChanged may be raised outside this component's renderer context, so
            // StateHasChanged is dispatched through InvokeAsync rather than called directly.
            InvokeAsync(StateHasChanged);
        }

        private async void GoBack()
        {
            // Both values are inverted rather than set, so a second click restores them.
            BotPromptEngineeringViewStateService.Show = !BotPromptEngineeringViewStateService.Show;
            RightBarOpenCloseBtnStateServices.StateValue = !RightBarOpenCloseBtnStateServices.StateValue;
            StateHasChanged();
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Unsubscribe on Dispose
        /// </summary>
        public void Dispose()
        {
            // The method group creates a new delegate here, but delegates compare equal by target
            // and method, so this removes the one added in OnInitializedAsync.
            ContactBotStateServices.OnStateChanged -= UpdateTopBar;
        }
        #endregion


        #region DI
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        #endregion
    }
}
