/*
 * Renders one saved chat exchange as a chat-style list: an optional user prompt followed by the
 * stored message, both taken from the bookmark held in SelectedSavedMessageState.
 * OnInitializedAsync loads that bookmark into Messages, then subscribes a handler to the state's
 * OnStateChanged event so the list is rebuilt and re-rendered each time the event fires, and
 * Dispose removes that same handler. BuildRenderTree builds all markup by hand. A bot message with
 * text gets collapsible panels for its references, personal information and actions, plus an Edit
 * menu that passes the current bookmark to ModalEditMessage. Clicking a reference's download icon
 * fetches the file through KnowledgeBaseStateService and hands the base64 content to a
 * browser-side JavaScript function.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Diagnostics.CodeAnalysis;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Modals;
using Pelvonor.Product.Guru.Chat.Utils;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Components
{
    /// <summary>
    /// SelectedSavedMessageState and KnowledgeBaseStateService are not declared here, so they come
    /// from the base type. IDisposable is implemented so the subscription made in
    /// OnInitializedAsync is removed when the component is torn down.
    /// </summary>
    public class SavedMessageConversation : SavedMessagesBaseStatesServices, IDisposable
    {
        /// <summary>
        /// Used only by DownloadSource, to call the browser-side DownloadFile function with the
        /// fetched file content.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        /// <summary>
        /// Starts as a plain instance so the field is not null before the first render. The
        /// component reference capture at the end of BuildRenderTree overwrites it with the
        /// rendered modal, which is the instance ShowEditMessageModal configures and opens.
        /// </summary>
        [AllowNull]
        private ModalEditMessage _editMessageModal = new();
        /// <summary>
        /// Holds at most two entries, the prompt (if any) and the message, and is rebuilt by
        /// HandleMessageList. It is empty until a bookmark has been loaded.
        /// </summary>
        private List<ChatMsg> Messages { get; set; } = new();
        /// <summary>
        /// The bookmark last read from the state. It is null when no bookmark is selected, and
        /// ShowEditMessageModal passes it to the modal as it stands.
        /// </summary>
        private ChatMsgBookmark SavedMessage { get; set; }
        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the exact delegate instance that was added.
        /// Writing a new lambda in Dispose would not match, and the handler would stay attached.
        /// </summary>
        private Action _onStateChanged;

        /// <summary>
        /// Sequence numbers must be literal constants that rise through the source, and inside
        /// loops the same numbers repeat on each iteration, which is how Blazor's diffing expects
        /// them. Every OpenElement needs a matching CloseElement in the same branch. Adding or
        /// moving an element therefore means choosing new numbers that keep the ascending order and
        /// balancing the closes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div and the simplebar-* wrappers below it are opened here. They are closed
            // in a block after the message list, so their nesting must stay in step with the
            // closes at the end of the method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "chat-conversation p-3 p-lg-4 ");
            builder.AddAttribute(2, "id", "chat-conversation");
            builder.AddAttribute(3, "data-simplebar", "init");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "simplebar-wrapper");
            builder.AddAttribute(6, "style", "margin: -24px;");
            builder.AddMarkupContent(7, "<div class=\"simplebar-height-auto-observer-wrapper\"><div class=\"simplebar-height-auto-observer\"></div></div>\r\n        ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "simplebar-mask");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "simplebar-offset");
            builder.AddAttribute(12, "style", "right: 0px; bottom: 0px;");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "id", "chatsimplebar");
            builder.AddAttribute(15, "class", "simplebar-content-wrapper");
            builder.AddAttribute(16, "style", "height: 100%; overflow: hidden;");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "simplebar-content");
            builder.AddAttribute(19, "style", "padding: 24px;");

            // Messages are list items inside this ul. It is closed first in the block of five
            // closes that follows the loop.
            builder.OpenElement(20, "ul");
            builder.AddAttribute(21, "class", "list-unstyled chat-conversation-list");
            builder.AddAttribute(22, "id", "users-conversation");

            // When nothing has been loaded yet, a single empty li is emitted so the list never
            // renders with zero children.
            if (!Messages.Any())
            {
                builder.AddMarkupContent(23, "<li></li>");
            }

            // Messages are shown by timestamp rather than by insertion order. OrderBy is stable,
            // so if the prompt and message share a CreatedAt, the prompt, which was added first,
            // still comes first.
            foreach (var message in Messages.OrderBy(x => x.CreatedAt))
            {
                // Only Bot and User authors are rendered. A message whose AuthorType is neither
                // produces no markup at all.
                if (message.AuthorType == ContactType.Bot)
                {
                    // A bot message with null or empty text still gets an li carrying its id, but
                    // no content, avatar or menu.
                    if (string.IsNullOrEmpty(message.Message))
                    {
                        builder.OpenElement(24, "li");
                        builder.AddAttribute(25, "id", message.Id);
                        builder.CloseElement();
                    }
                    else
                    {
                        // For a bot message with text, this li is closed by the last of the three
                        // closes at the end of this branch. Those three close user-chat-content,
                        // conversation-list and then this li.
                        builder.OpenElement(26, "li");
                        builder.AddAttribute(27, "id", message.Id);
                        builder.AddAttribute(28, "class", "chat-list botresponse");

                        builder.OpenElement(29, "div");
                        builder.AddAttribute(30, "class", "conversation-list");

                        builder.OpenElement(31, "div");
                        builder.AddAttribute(32, "class", "chat-avatar");
                        builder.OpenElement(33, "span");
                        builder.AddAttribute(34, "class", "rounded-circle text-uppercase text-white bg-secondary");
                        builder.AddAttribute(35, "style", "padding: 4px;");
                        builder.OpenElement(36, "span");
                        builder.AddAttribute(37, "class", "username");
                        builder.AddAttribute(38, "style", "font-size: 10px;");
                        // Shows up to the first two characters of the contact name as initials.
                        // For example, "Assistant" gives "As" and "X" gives "X", because Math.Min
                        // keeps Substring within the string's length.
                        builder.AddContent(39, message.ContactName.Substring(0, Math.Min(2, message.ContactName.Length)));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(40, "\r\n                                                ");

                        builder.OpenElement(41, "div");
                        builder.AddAttribute(42, "class", "user-chat-content");
                        builder.OpenElement(43, "div");
                        builder.AddAttribute(44, "class", "ctext-wrap");
                        builder.OpenElement(45, "div");
                        builder.AddAttribute(46, "class", "ctext-wrap-content");

                        builder.OpenElement(47, "div");
                        builder.AddAttribute(48, "class", "mb-0 ctext-content");
                        // The text goes through SanityCheck.TransformHtml and is then wrapped in
                        // MarkupString, so it is inserted as raw HTML rather than HTML-encoded
                        // text. User messages further down use plain AddContent instead.
                        builder.AddContent(49, new MarkupString(SanityCheck.TransformHtml(message.Message)));
                        // While the message is not marked Completed, a typing animation is
                        // appended beneath the text inside the same content div.
                        if (!message.Completed)
                        {
                            builder.AddMarkupContent(50, "<br>\r\n                                                                    <lottie-player src=\"assets/images/json/106181-chat-typing.json\" background=\"transparent\" speed=\"1\" style=\"width: 60px;\" loop autoplay></lottie-player>");
                        }
                        builder.CloseElement();

                        // The toggle button targets "#sources-" plus the message id, and the panel
                        // below uses that same id. For an id of 42, both sides use "sources-42",
                        // so each message's panel expands independently of the others. The five
                        // closes after the reference loop close the flex row, accordion-body,
                        // collapse div, accordion-item and accordion.
                        if (message.References.Any())
                        {
                            builder.AddMarkupContent(51, "<br>");
                            builder.OpenElement(52, "div");
                            builder.AddAttribute(53, "class", "accordion");
                            builder.AddAttribute(54, "id", "accordionExample");
                            builder.AddAttribute(55, "style", "min-width:500px");
                            builder.OpenElement(56, "div");
                            builder.AddAttribute(57, "class", "accordion-item");

                            builder.OpenElement(58, "h2");
                            builder.AddAttribute(59, "class", "accordion-header");
                            builder.AddAttribute(60, "id", "headingThree");
                            builder.OpenElement(61, "button");
                            builder.AddAttribute(62, "class", "accordion-button collapsed");
                            builder.AddAttribute(63, "type", "button");
                            builder.AddAttribute(64, "data-bs-toggle", "collapse");
                            builder.AddAttribute(65, "data-bs-target", "#sources-" + message.Id);
                            builder.AddAttribute(66, "aria-expanded", "false");
                            builder.AddAttribute(67, "aria-controls", "collapseThree");
                            builder.AddMarkupContent(68, "<i class=\"ri-attachment-2\"></i> Sources\r\n                                                                            ");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(69, "\r\n                                                                        ");

                            builder.OpenElement(70, "div");
                            builder.AddAttribute(71, "id", "sources-" + message.Id);
                            builder.AddAttribute(72, "class", "accordion-collapse collapse");
                            builder.AddAttribute(73, "aria-labelledby", "headingThree");
                            builder.AddAttribute(74, "data-bs-parent", "#accordionExample");
                            builder.OpenElement(75, "div");
                            builder.AddAttribute(76, "class", "accordion-body");
                            builder.OpenElement(77, "div");
                            builder.AddAttribute(78, "class", "d-flex d-flex-row");

                            // Each reference becomes a card showing its name, an optional page
                            // line and a download link. The three closes at the end of the loop
                            // body match the three divs opened at its start.
                            foreach (var docRef in message.References)
                            {
                                builder.OpenElement(79, "div");
                                builder.AddAttribute(80, "class", "col-md-6");
                                builder.OpenElement(81, "div");
                                builder.AddAttribute(82, "class", "p-1 border-success border rounded-3");
                                builder.AddAttribute(83, "style", "padding-top: 5px; margin-top: 10px;margin-right:10px");
                                builder.OpenElement(84, "div");
                                builder.AddAttribute(85, "class", "d-flex align-items-center attached-file");
                                builder.AddMarkupContent(86, "<div class=\"flex-shrink-0 avatar-sm me-3 ms-0 attached-file-avatar\"><div class=\"avatar-title bg-soft-success text-success rounded-circle font-size-20\"><i class=\"ri-attachment-2\"></i></div></div>\r\n                                                                                                    ");

                                builder.OpenElement(87, "div");
                                builder.AddAttribute(88, "class", "flex-grow-1 overflow-hidden");
                                builder.OpenElement(89, "div");
                                builder.AddAttribute(90, "class", "text-start");
                                builder.OpenElement(91, "h5");
                                builder.AddAttribute(92, "class", "font-size-14 mb-1");
                                builder.AddContent(93, docRef.Name);
                                builder.CloseElement();
                                // The page line appears only for a positive Position. A value of 3
                                // prints "Page: 3", while zero or a negative value omits the
                                // paragraph.
                                if (docRef.Position > 0d)
                                {
                                    builder.OpenElement(94, "p");
                                    builder.AddAttribute(95, "class", "text-muted text-truncate font-size-10 mb-0");
                                    builder.AddContent(96, "Page: ");
                                    builder.AddContent(97, docRef.Position);
                                    builder.CloseElement();
                                }
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(98, "\r\n                                                                                                    ");

                                builder.OpenElement(99, "div");
                                builder.AddAttribute(100, "class", "flex-shrink-0 ms-4");
                                builder.OpenElement(101, "div");
                                builder.AddAttribute(102, "class", "d-flex gap-2 font-size-20 d-flex align-items-start");
                                builder.OpenElement(103, "div");
                                builder.OpenElement(104, "a");
                                builder.AddAttribute(105, "class", "text-muted pointer");
                                // The lambda captures the foreach variable docRef. C# gives each
                                // iteration its own variable, so each card's link downloads its
                                // own document, not the last one in the list.
                                builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                    async () => { await DownloadSource(docRef.KnowledgeId, docRef.Name, docRef.Extension); }));
                                builder.AddMarkupContent(107, "<i class=\"bx bxs-download\"></i>");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();

                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }

                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // Uses the same accordion layout as the references block, but its target
                        // and panel ids are prefixed with "personal-", so it collapses separately
                        // from the sources panel of the same message.
                        if (message.PersonalInformation.Any())
                        {
                            builder.AddMarkupContent(108, "<br>");
                            builder.OpenElement(109, "div");
                            builder.AddAttribute(110, "class", "accordion");
                            builder.AddAttribute(111, "id", "accordionExample");
                            builder.AddAttribute(112, "style", "min-width:500px");
                            builder.OpenElement(113, "div");
                            builder.AddAttribute(114, "class", "accordion-item");

                            builder.OpenElement(115, "h2");
                            builder.AddAttribute(116, "class", "accordion-header");
                            builder.AddAttribute(117, "id", "headingThree");
                            builder.OpenElement(118, "button");
                            builder.AddAttribute(119, "class", "accordion-button collapsed");
                            builder.AddAttribute(120, "type", "button");
                            builder.AddAttribute(121, "data-bs-toggle", "collapse");
                            builder.AddAttribute(122, "data-bs-target", "#personal-" + message.Id);
                            builder.AddAttribute(123, "aria-expanded", "false");
                            builder.AddAttribute(124, "aria-controls", "collapseThree");
                            builder.AddMarkupContent(125, "<i class=\"bx bxs-shield-x text-danger\"></i> Personally Identifiable Information\r\n                                                                            ");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(126, "\r\n                                                                        ");

                            builder.OpenElement(127, "div");
                            builder.AddAttribute(128, "id", "personal-" + message.Id);
                            builder.AddAttribute(129, "class", "accordion-collapse collapse");
                            builder.AddAttribute(130, "aria-labelledby", "headingThree");
                            builder.AddAttribute(131, "data-bs-parent", "#accordionExample");
                            builder.OpenElement(132, "div");
                            builder.AddAttribute(133, "class", "accordion-body");
                            builder.OpenElement(134, "div");
                            builder.AddAttribute(135, "class", "d-flex d-flex-row");

                            foreach (var entity in message.PersonalInformation)
                            {
                                builder.OpenElement(136, "span");
                                builder.AddAttribute(137, "class", "badge rounded-pill bg-danger");
                                builder.OpenElement(138, "b");
                                builder.AddContent(139, entity.Category);
                                builder.CloseElement();
                                builder.AddContent(140, ": ");
                                builder.AddContent(141, entity.Text);
                                builder.CloseElement();
                            }

                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // Uses the same accordion layout again, with "actions-" ids and its own
                        // container id, so it opens and closes independently of the other two
                        // panels.
                        if (message.Actions.Any())
                        {
                            builder.AddMarkupContent(142, "<br>");
                            builder.OpenElement(143, "div");
                            builder.AddAttribute(144, "class", "accordion");
                            builder.AddAttribute(145, "id", "accordionActions");
                            builder.AddAttribute(146, "style", "min-width:500px");
                            builder.OpenElement(147, "div");
                            builder.AddAttribute(148, "class", "accordion-item");

                            builder.OpenElement(149, "h2");
                            builder.AddAttribute(150, "class", "accordion-header");
                            builder.AddAttribute(151, "id", "headingThree");
                            builder.OpenElement(152, "button");
                            builder.AddAttribute(153, "class", "accordion-button collapsed");
                            builder.AddAttribute(154, "type", "button");
                            builder.AddAttribute(155, "data-bs-toggle", "collapse");
                            builder.AddAttribute(156, "data-bs-target", "#actions-" + message.Id);
                            builder.AddAttribute(157, "aria-expanded", "false");
                            builder.AddAttribute(158, "aria-controls", "collapseThree");
                            builder.AddMarkupContent(159, "<i class=\"bx bx-analyse\"></i> Actions\r\n                                                                            ");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(160, "\r\n                                                                        ");

                            builder.OpenElement(161, "div");
                            builder.AddAttribute(162, "id", "actions-" + message.Id);
                            builder.AddAttribute(163, "class", "accordion-collapse collapse");
                            builder.AddAttribute(164, "aria-labelledby", "headingThree");
                            builder.AddAttribute(165, "data-bs-parent", "#accordionExample");
                            builder.OpenElement(166, "div");
                            builder.AddAttribute(167, "class", "accordion-body");
                            builder.OpenElement(168, "div");
                            builder.AddAttribute(169, "class", "d-flex d-flex-row");

                            foreach (var action in message.Actions)
                            {
                                builder.OpenElement(170, "div");
                                builder.AddAttribute(171, "class", "col-md-12");
                                builder.OpenElement(172, "a");
                                // Each action renders as a link whose href is the action's
                                // Parameter and which opens in a new tab. The card shows the
                                // action's name as its heading.
                                builder.AddAttribute(173, "href", action.Parameter);
                                builder.AddAttribute(174, "target", "_blank");
                                builder.OpenElement(175, "div");
                                builder.AddAttribute(176, "class", "p-1 border-success border rounded-3");
                                builder.AddAttribute(177, "style", "padding-top: 5px; margin-top: 10px;margin-right:10px");
                                builder.OpenElement(178, "div");
                                builder.AddAttribute(179, "class", "d-flex align-items-center attached-file");
                                builder.AddMarkupContent(180, "<div class=\"flex-shrink-0 avatar-sm me-3 ms-0 attached-file-avatar\"><div class=\"avatar-title bg-soft-success text-success rounded-circle font-size-20\"><i class=\"bx bx-analyse\"></i></div></div>\r\n                                                                                                        ");
                                builder.OpenElement(181, "div");
                                builder.AddAttribute(182, "class", "flex-grow-1 overflow-hidden");
                                builder.OpenElement(183, "div");
                                builder.AddAttribute(184, "class", "text-start");
                                builder.OpenElement(185, "h5");
                                builder.AddAttribute(186, "class", "font-size-14 mb-1");
                                builder.AddContent(187, action.Action);
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }

                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // Closes ctext-wrap-content, so the dropdown that follows sits beside the
                        // message body inside ctext-wrap.
                        builder.CloseElement();
                        builder.AddMarkupContent(188, "\r\n\r\n\r\n                                                        ");

                        builder.OpenElement(189, "div");
                        builder.AddAttribute(190, "class", "align-self-start message-box-drop dropdown");
                        builder.AddMarkupContent(191, "<button aria-haspopup=\"true\" class=\"btn btn-toggle dropdown-toggle\" aria-expanded=\"true\" data-bs-toggle=\"dropdown\"><i class=\"ri-more-2-fill\"></i></button>\r\n                                                            ");
                        builder.OpenElement(192, "div");
                        builder.AddAttribute(193, "tabindex", "-1");
                        builder.AddAttribute(194, "role", "menu");
                        builder.AddAttribute(195, "aria-hidden", "false");
                        builder.AddAttribute(196, "class", "dropdown-menu");
                        builder.AddAttribute(197, "data-popper-placement", "top-start");
                        builder.AddAttribute(198, "style", "position: absolute; inset: auto auto 0px 0px; transform: translate3d(0px, -43px, 0px);");
                        builder.OpenElement(199, "button");
                        builder.AddAttribute(200, "type", "button");
                        builder.AddAttribute(201, "tabindex", "0");
                        builder.AddAttribute(202, "class", "dropdown-item d-flex justify-content-between align-items-center");
                        // The Edit entry exists only in bot messages. It hands the currently
                        // loaded bookmark, not this particular rendered message, to the edit
                        // modal.
                        builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowEditMessageModal));
                        builder.AddMarkupContent(204, "Edit <i class=\"bx bx-save ms-2 text-muted\"></i>");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        // Closes ctext-wrap. The name line below is still inside
                        // user-chat-content.
                        builder.CloseElement();
                        builder.AddMarkupContent(205, "\r\n                                                    ");

                        builder.OpenElement(206, "div");
                        builder.AddAttribute(207, "class", "conversation-name");
                        builder.AddContent(208, message.ContactName);
                        builder.AddMarkupContent(209, "\r\n\r\n                                                        ");
                        builder.AddMarkupContent(210, "<span class=\"badge badge-primary\">Bot</span>\r\n                                                        ");
                        builder.OpenElement(211, "small");
                        builder.AddAttribute(212, "class", "text-muted mb-0 ms-2");
                        // Formats the time of day in 24-hour form without a date, so 2:05:09 PM
                        // shows as "14:05:09".
                        builder.AddContent(213, message.CreatedAt.ToString("HH:mm:ss"));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                // This is a separate check rather than an else, so each message is tested against
                // both author types. User text goes through AddContent and is therefore
                // HTML-encoded, unlike bot text.
                if (message.AuthorType == ContactType.User)
                {
                    builder.OpenElement(214, "li");
                    builder.AddAttribute(215, "class", "chat-list right");
                    builder.OpenElement(216, "div");
                    builder.AddAttribute(217, "class", "conversation-list");
                    builder.AddMarkupContent(218, "<div class=\"chat-avatar\"><img src=\"assets/images/users/User-avatar.svg.png\" alt class=\"profile-user rounded-circle\"></div>\r\n                                            ");

                    builder.OpenElement(219, "div");
                    builder.AddAttribute(220, "class", "user-chat-content");
                    builder.OpenElement(221, "div");
                    builder.AddAttribute(222, "class", "ctext-wrap");
                    builder.OpenElement(223, "div");
                    builder.AddAttribute(224, "class", "ctext-wrap-content");
                    builder.OpenElement(225, "p");
                    builder.AddAttribute(226, "class", "mb-0 ctext-content");
                    builder.AddContent(227, message.Message);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(228, "\r\n                                                    ");
                    builder.AddMarkupContent(229, "<div class=\"align-self-start message-box-drop dropdown\"><a role=\"button\" aria-haspopup=\"true\" class=\"btn btn-toggle\" aria-expanded=\"true\"><i class=\"ri-more-2-fill\"></i></a>\r\n                                                        <div tabindex=\"-1\" role=\"menu\" aria-hidden=\"false\" class=\"dropdown-menu\" data-popper-placement=\"top-start\" style=\"position: absolute; inset: auto auto 0px 0px; transform: translate3d(0px, -43px, 0px);\"><button type=\"button\" to=\"#\" tabindex=\"0\" role=\"menuitem\" class=\"d-flex align-items-center justify-content-between dropdown-item\">Copy <i class=\"bx bx-copy-alt text-muted ms-2\"></i></button>\r\n                                                            <button type=\"button\" to=\"#\" tabindex=\"0\" role=\"menuitem\" class=\"d-flex align-items-center justify-content-between dropdown-item\">Improve My Question <i class=\"bx bx-comment-check text-muted ms-2\"></i></button></div></div>");
                    builder.CloseElement();
                    builder.AddMarkupContent(230, "\r\n                                                ");

                    // The name line shows the time followed by the fixed label "You", not the
                    // message's contact name.
                    builder.OpenElement(231, "div");
                    builder.AddAttribute(232, "class", "conversation-name");
                    builder.AddMarkupContent(233, "<span class=\"me-1 text-white\"><i class=\"bx bx-check-double bx-check\"></i></span>");
                    builder.OpenElement(234, "small");
                    builder.AddAttribute(235, "class", "text-muted mb-0 me-2");
                    builder.AddContent(236, message.CreatedAt.ToString("HH:mm:ss"));
                    builder.CloseElement();
                    builder.AddMarkupContent(237, "You\r\n                                                ");
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // These five closes end the ul, simplebar-content, content-wrapper, offset and mask,
            // in that order. The placeholder markup that follows belongs to the simplebar-wrapper,
            // which is closed right after it.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(238, "\r\n        <div class=\"simplebar-placeholder\" style=\"width: auto; height: 148px;\"></div>");
            builder.CloseElement();

            builder.AddMarkupContent(239, "\r\n    ");
            builder.AddMarkupContent(240, "<div class=\"simplebar-track simplebar-horizontal\" style=\"visibility: hidden;\"><div class=\"simplebar-scrollbar\" style=\"width: 0px; display: none;\"></div></div>\r\n    ");
            builder.AddMarkupContent(241, "<div class=\"simplebar-track simplebar-vertical\" style=\"visibility: hidden;\"><div class=\"simplebar-scrollbar\" style=\"height: 0px; display: none;\"></div></div>");
            // Closes the outermost div opened at the top of the method, after the two scrollbar
            // track elements have been added inside it.
            builder.CloseElement();
            builder.AddMarkupContent(242, "\r\n\r\n");

            // The modal is rendered once, outside the scroll container. The reference capture
            // replaces _editMessageModal with this rendered instance each time it renders.
            builder.OpenComponent<ModalEditMessage>(243);
            builder.AddComponentReferenceCapture(244, value => { _editMessageModal = (ModalEditMessage)value; });
            builder.CloseComponent();
        }

        /// <summary>
        /// The bookmark is loaded before the handler is subscribed, so the first render has data.
        /// The handler is an async lambda assigned to an Action, which makes it async void:
        /// whatever raises OnStateChanged cannot await it, and exceptions thrown in it are not
        /// returned to that caller.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await HandleMessageList();
            _onStateChanged = async () => { await HandleMessageList(); };
            SelectedSavedMessageState.OnStateChanged += _onStateChanged;
        }

        /// <summary>
        /// Requests the file with metadata set to false, then passes the base64 result and a file
        /// name to the JavaScript DownloadFile function. The name is the base name, a dot and the
        /// extension, so "manual" and "pdf" give "manual.pdf".
        /// </summary>
        private async Task DownloadSource(Guid docRefKnowledgeId, string fileName, string extension)
        {
            var base64String =
                await KnowledgeBaseStateService.DownloadFile(docRefKnowledgeId, metadata: false);
            await JSRuntime.InvokeVoidAsync("DownloadFile", base64String, fileName + "." + extension);
        }

        /// <summary>
        /// Reads the selected bookmark from state and rebuilds Messages from it. When the state
        /// holds no bookmark, SavedMessage becomes null but Messages keeps its previous contents. A
        /// re-render is requested in either case.
        /// </summary>
        private async Task HandleMessageList()
        {
            SavedMessage = SelectedSavedMessageState.StateValue;
            if (SelectedSavedMessageState.StateValue != null)
            {
                // A fresh list is built on each call, so entries from a previously selected
                // bookmark do not accumulate.
                this.Messages = new List<ChatMsg>();
                // The prompt is optional, and when it is missing only the message entry is added.
                // The message itself is added regardless of the prompt.
                if (SelectedSavedMessageState.StateValue?.Prompt != null)
                {
                    Messages.Add(SelectedSavedMessageState.StateValue.Prompt);
                }

                Messages.Add(SelectedSavedMessageState.StateValue.Message);
            }

            // InvokeAsync runs StateHasChanged on the renderer's synchronization context. This is
            // needed because the call can come from the state event, not only from a lifecycle
            // method.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sets the modal's message before opening it, so the modal shows the bookmark currently
        /// loaded here. The modal is the instance captured during the last render.
        /// </summary>
        private void ShowEditMessageModal()
        {
            _editMessageModal.message = this.SavedMessage;
            _editMessageModal.Instance.Open(null, null);
        }

        /// <summary>
        /// Unsubscribes the exact delegate stored in _onStateChanged. Without this, the state would
        /// keep the component reachable and would keep asking a disposed component to reload and
        /// re-render.
        /// </summary>
        public void Dispose()
        {
            SelectedSavedMessageState.OnStateChanged -= _onStateChanged;
        }
    }
}
