/*
 * Builds the right-hand profile side bar as a row of icon tabs with a single panel under them,
 * chosen by the private _viewName string. Clicking a tab calls ShowView, and the click callback
 * re-renders the component, which both marks the matching tab active and swaps the panel.
 * TrendingTopics is always available. The other tabs and their panels appear only when
 * ExternalConversation.StateValue is false and ClaimsChecker.IsAllowed accepts their claim names.
 * Each panel checks the same condition as its tab, so a view whose tab is hidden never renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar
{
    public class ProfileSideBar : ComponentBase
    {
        [Inject]
        private ExternalConversationState<bool> ExternalConversation { get; set; }

        /// <summary>
        /// The trending view is the default, and it is the only one with no claim or
        /// external-conversation check.
        /// </summary>
        private string _viewName = "TrendingTopics";

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        /// <summary>
        /// Only sets the name; the re-render comes from the EventCallback that calls this, not from
        /// this method.
        /// </summary>
        private void ShowView(string viewName)
        {
            _viewName = viewName;
        }

        /// <summary>
        /// Gives the selected tab the active class and every other tab text-white; e.g. with
        /// _viewName "BotUser", the BotUser tab gets active-right-bar-btn and the TrendingTopics
        /// tab gets text-white.
        /// </summary>
        private string GetButtonClass(string buttonName)
        {
            return _viewName == buttonName ? "active-right-bar-btn" : "text-white";
        }

        private string GetButtonBackgroundClass(string buttonName)
        {
            return _viewName == buttonName ? "text-white" : "text-white";
        }

        private string GetButtonTextColorClass(string buttonName)
        {
            return _viewName == buttonName ? "text-white" : "text-white";
        }

        /// <summary>
        /// Sequence numbers are fixed per source location so Blazor's diff can match elements
        /// between renders; the conditional blocks keep distinct numbers so that toggling one does
        /// not shift the others.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "user-profile-sidebar");

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "user-profile-desc");

            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "text-center back-ground-black borders-default");
            __builder.AddAttribute(6, "style", "padding: 04px;");

            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "row");
            __builder.AddAttribute(9, "style", "padding-top: 26px;");

            // Static markup with no Blazor event handler attached; it is emitted on every render
            // regardless of claims.
            __builder.AddMarkupContent(10, "<div class=\"col-sm col-2 px-0 mobile-only\"><button type=\"button\" class=\"btn nav-btn user-profile-show px-0\" title=\"close\"><i type=\"solid\" class=\"bx bx-arrow-back\" style=\"color: white;font-size:14px;margin-top: 5px;\"></i></button></div>\r\n                ");

            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "col-sm col-2");

            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "mb-4");

            __builder.OpenElement(15, "button");
            __builder.AddAttribute(16, "type", "button");
            __builder.AddAttribute(17, "class", "btn-to-right-menu btn avatar-sm p-0 " + GetButtonClass("TrendingTopics"));
            // Creating the callback with this as receiver makes Blazor re-render this component
            // after ShowView returns, which updates both the tab classes and the panel.
            __builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ShowView("TrendingTopics")));

            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "icon-slide rounded " + GetButtonBackgroundClass("TrendingTopics") + " " + GetButtonTextColorClass("TrendingTopics"));
            __builder.AddMarkupContent(21, "<i class=\"bx bxs-hot\"></i>");
            __builder.CloseElement(); // span
            __builder.CloseElement(); // button
            __builder.CloseElement(); // div
            __builder.CloseElement(); // div
            // Hidden whenever the conversation is external or the claim check fails; the
            // Knowledges panel below repeats this exact test.
            if (!ExternalConversation.StateValue && ClaimsChecker.IsAllowed(new[] { "Create Bots", "Update Bots" }))
            {
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "class", "col-sm col-2");

                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "class", "mb-4");

                __builder.OpenElement(26, "button");
                __builder.AddAttribute(27, "type", "button");
                __builder.AddAttribute(28, "class", "btn-to-right-menu btn avatar-sm p-0 " + GetButtonClass("Knowledges"));
                __builder.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ShowView("Knowledges")));

                __builder.OpenElement(30, "span");
                __builder.AddAttribute(31, "class", "icon-slide rounded " + GetButtonBackgroundClass("Knowledges") + " " + GetButtonTextColorClass("Knowledges"));
                __builder.AddMarkupContent(32, "<i class=\"bx bxs-data\"></i>");
                __builder.CloseElement(); // span
                __builder.CloseElement(); // button
                __builder.CloseElement(); // div
                __builder.CloseElement(); // div
            }

            // One condition controls both the BotUser and Information tabs, so they always appear
            // or disappear together.
            if (!ExternalConversation.StateValue && ClaimsChecker.IsAllowed(new[] { "Create Bots", "Update Bots" }))
            {
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "col-sm col-2");

                __builder.OpenElement(35, "div");
                __builder.AddAttribute(36, "class", "mb-4");

                __builder.OpenElement(37, "button");
                __builder.AddAttribute(38, "type", "button");
                __builder.AddAttribute(39, "class", " btn-to-right-menu btn avatar-sm p-0 " + GetButtonClass("BotUser"));
                __builder.AddAttribute(40, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ShowView("BotUser")));

                __builder.OpenElement(41, "span");
                __builder.AddAttribute(42, "class", "icon-slide rounded " + GetButtonBackgroundClass("BotUser") + " " + GetButtonTextColorClass("BotUser"));
                __builder.AddMarkupContent(43, "<i class=\"bx bxs-user\"></i>");
                __builder.CloseElement(); // span
                __builder.CloseElement(); // button
                __builder.CloseElement(); // div
                __builder.CloseElement(); // div

                // Whitespace between the two tabs so their inline spacing matches the other tabs
                // in the row.
                __builder.AddMarkupContent(44, "\r\n                    ");

                __builder.OpenElement(45, "div");
                __builder.AddAttribute(46, "class", "col-sm col-2");

                __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "class", "mb-4");

                __builder.OpenElement(49, "button");
                __builder.AddAttribute(50, "type", "button");
                __builder.AddAttribute(51, "class", "btn-to-right-menu btn avatar-sm p-0 " + GetButtonClass("Information"));
                __builder.AddAttribute(52, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ShowView("Information")));

                __builder.OpenElement(53, "span");
                __builder.AddAttribute(54, "class", "icon-slide rounded " + GetButtonBackgroundClass("Information") + " " + GetButtonTextColorClass("Information"));
                __builder.AddMarkupContent(55, "<i class=\"bx bxs-message-alt-detail\"></i>");
                __builder.CloseElement(); // span
                __builder.CloseElement(); // button
                __builder.CloseElement(); // div
                __builder.CloseElement(); // div
            }

            // Configuration passes an extra claim name, "Supplementary Instructions", to
            // IsAllowed, and its panel below repeats this three-name list.
            if (!ExternalConversation.StateValue && ClaimsChecker.IsAllowed(new[] { "Create Bots", "Update Bots", "Supplementary Instructions" }))
            {
                __builder.OpenElement(56, "div");
                __builder.AddAttribute(57, "class", "col-sm col-2");

                __builder.OpenElement(58, "div");
                __builder.AddAttribute(59, "class", "mb-4");

                __builder.OpenElement(60, "button");
                __builder.AddAttribute(61, "type", "button");
                __builder.AddAttribute(62, "class", "btn-to-right-menu btn avatar-sm p-0 " + GetButtonClass("Configuration"));
                __builder.AddAttribute(63, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ShowView("Configuration")));

                __builder.OpenElement(64, "span");
                __builder.AddAttribute(65, "class", "icon-slide rounded " + GetButtonBackgroundClass("Configuration") + " " + GetButtonTextColorClass("Configuration"));
                __builder.AddMarkupContent(66, "<i class=\"bx bxs-cog\"></i>");
                __builder.CloseElement(); // span
                __builder.CloseElement(); // button
                __builder.CloseElement(); // div
                __builder.CloseElement(); // div
            }

            // Closes the row of tabs and then the black header block, so the panels below render
            // under the header inside user-profile-desc.
            __builder.CloseElement(); // div
            __builder.CloseElement(); // div

            // If the conversation turns external while another view is selected, none of these
            // blocks match and no panel renders until TrendingTopics is clicked.
            if (_viewName == "TrendingTopics")
            {
                __builder.OpenElement(67, "div");
                __builder.AddAttribute(68, "class", "p-4 height-100");
                __builder.OpenComponent<Pages.ChatBots.Components.Areas.SideBar.Components.TrendingTopics>(69);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // Each panel repeats its tab's guard, so a _viewName left over from before a claim or
            // external-state change cannot show a panel whose tab is hidden.
            if (_viewName == "Knowledges" && !ExternalConversation.StateValue && ClaimsChecker.IsAllowed(new[] { "Create Bots", "Update Bots" }))
            {
                __builder.OpenElement(70, "div");

                __builder.AddAttribute(71, "class", "p-4 height-100");

                __builder.OpenComponent<Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.Basic.Knowledges>(72);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // Information is the only panel wrapped in a ScrollContainer instead of a padded div,
            // and it omits bottom padding (px-4 pt-4).
            if (_viewName == "Information" && !ExternalConversation.StateValue && ClaimsChecker.IsAllowed(new[] { "Create Bots", "Update Bots" }))
            {
                __builder.OpenComponent<ScrollContainer>(73);
                __builder.AddAttribute(74, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.OpenElement(75, "div");
                    __builder2.AddAttribute(76, "class", "px-4 pt-4 height-100");
                    __builder2.OpenComponent<Pages.ChatBots.Components.Areas.SideBar.Components.Information>(77);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            // BotUser loads its own access list when it first renders, so it is only created while
            // this view is selected.
            if (_viewName == "BotUser" && !ExternalConversation.StateValue && ClaimsChecker.IsAllowed(new[] { "Create Bots", "Update Bots" }))
            {
                __builder.OpenElement(78, "div");

                __builder.AddAttribute(79, "class", "p-4 height-100");

                __builder.OpenComponent<Pages.ChatBots.Components.Areas.SideBar.Components.BotUser>(80);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            if (_viewName == "Configuration" && !ExternalConversation.StateValue && ClaimsChecker.IsAllowed(new[] { "Create Bots", "Update Bots", "Supplementary Instructions" }))
            {
                __builder.OpenElement(81, "div");

                __builder.AddAttribute(82, "class", "p-4 height-100");

                __builder.OpenComponent<Pages.ChatBots.Components.Areas.SideBar.Components.Configuration>(83);
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            // Closes user-profile-desc and then the outer user-profile-sidebar element opened at
            // the top.
            __builder.CloseElement(); // div
            __builder.CloseElement(); // div
        }
    }
}
