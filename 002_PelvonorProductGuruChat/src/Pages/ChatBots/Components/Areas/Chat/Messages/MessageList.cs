/*
 * Renders the chat conversation for the selected bot as a scrolling list, and lets the user save,
 * rate, download from and follow up on each message. UpdateMessageList first makes sure a greeting
 * exists. It then copies the messages whose ContactUserId matches the bot into Messages, which
 * BuildRenderTree sorts by CreatedAt and hands to a Virtualize component. Handlers attached in
 * OnInitialized rerun that update when the bot or chat-message state changes, while playground
 * changes only trigger a re-render, and Dispose detaches the same three handlers. Clicking a
 * message control fills one of three modal components, captured as references during rendering,
 * and opens it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Utils;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.Messages;

/// <summary>
/// Hand-written Blazor component: the markup is built directly in BuildRenderTree instead of from a
/// .razor template. It implements IDisposable so the state-service subscriptions made in
/// OnInitialized can be removed.
/// </summary>
public class MessageList : ChatMessageBaseStateServices, IDisposable
{
    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; }
    /// <summary>
    /// Holds only the current bot's messages, replaced on every UpdateMessageList call. The
    /// ShowSave* methods look up both the clicked message and its prompt here, so a prompt held
    /// only for another bot will not be found.
    /// </summary>
    List<ChatMsg> Messages { get; set; } = new();
    /// <summary>
    /// Every rendered list item writes its element into this field, so after a render it refers to
    /// whichever item was captured last.
    /// </summary>
    ElementReference receivedMessageRef;

    /// <summary>
    /// These three modal references are set by AddComponentReferenceCapture during rendering and
    /// are null until the first render completes. The save-message and prompt-template modals are
    /// only rendered, and so only assigned, when ExternalConversation.StateValue is false.
    /// </summary>
    private Modals.ModalSaveMessage ModalSaveMessage { get; set; }
    private Modals.ModalSaveFeedback ModalSaveFeedback { get; set; }
    private Modals.ModalSavePromptTemplate ModalSavePromptTemplate { get; set; }

    /// <summary>
    /// The numbers passed as the first argument are sequence numbers that Blazor's diffing uses to
    /// match render output across renders. Each must stay a fixed literal tied to its source
    /// position, and reusing one inside a loop is expected. Every OpenElement/OpenComponent needs
    /// exactly one matching Close call on every branch, or the tree nests wrongly.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer container plus the wrapper, mask, offset and content divs that the SimpleBar
        // scrollbar script expects, written out statically with their data-simplebar and inline
        // styles.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "chat-conversation p-3 p-lg-4 ");
        builder.AddAttribute(2, "id", "chat-conversation");
        builder.AddAttribute(3, "data-simplebar", "init");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "simplebar-wrapper");
        builder.AddAttribute(6, "style", "margin: -24px;");
        builder.AddMarkupContent(7, "<div class=\"simplebar-height-auto-observer-wrapper\"><div class=\"simplebar-height-auto-observer\"></div></div>\r\n");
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
        builder.OpenElement(20, "ul");
        builder.AddAttribute(21, "class", "list-unstyled chat-conversation-list");
        builder.AddAttribute(22, "id", "users-conversation");
        // With no messages an empty list item is emitted ahead of the Virtualize component, so the
        // ul is never rendered without children.
        if (!Messages.Any())
        {
            builder.AddMarkupContent(23, "<li></li>");
        }
        // Virtualize renders only the items near the viewport, calling the ChildContent fragment
        // below once per visible message.
        builder.OpenComponent<Virtualize<ChatMsg>>(24);
        // A freshly sorted copy is passed on each render, so messages appear oldest first
        // regardless of their order in Messages.
        builder.AddComponentParameter(25, "Items", Messages.OrderBy(x => x.CreatedAt).ToList());
        // Renders one message. Bot and User authors get different layouts, and a message with any
        // other AuthorType produces no markup because both checks are plain ifs.
        builder.AddComponentParameter(26, "ChildContent", (RenderFragment<ChatMsg>)(message => itemBuilder =>
        {
            if (message.AuthorType == ContactType.Bot)
            {
                // A bot message with no text yet gets a bare list item that carries only its alert
                // boxes. This keeps the item's id in the DOM while the answer itself is still
                // empty.
                if (string.IsNullOrEmpty(message.Message))
                {
                    itemBuilder.OpenElement(27, "li");
                    itemBuilder.AddAttribute(28, "id", message.Id);
                    itemBuilder.AddElementReferenceCapture(29, value => receivedMessageRef = value);
                    // AlertMessages is checked for null before Any() here and below, while
                    // References, PersonalInformation, Actions and NextQuestions are called
                    // without such a check.
                    if (message.AlertMessages != null && message.AlertMessages.Any())
                    {
                        foreach (var alert in message.AlertMessages)
                        {
                            itemBuilder.OpenElement(30, "div");
                            itemBuilder.AddAttribute(31, "class", "alert alert-dark");
                            itemBuilder.AddAttribute(32, "role", "alert");
                            itemBuilder.OpenElement(33, "h4");
                            itemBuilder.AddAttribute(34, "class", "alert-heading");
                            itemBuilder.AddContent(35, alert.Type);
                            itemBuilder.CloseElement();
                            itemBuilder.AddMarkupContent(36, "\r\n                                            ");
                            itemBuilder.OpenElement(37, "p");
                            itemBuilder.AddContent(38, alert.Value);
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }
                    }
                    itemBuilder.CloseElement();
                }
                else
                {
                    itemBuilder.OpenElement(39, "li");
                    itemBuilder.AddAttribute(40, "id", message.Id);
                    itemBuilder.AddAttribute(41, "class", "chat-list botresponse");
                    itemBuilder.AddElementReferenceCapture(42, value => receivedMessageRef = value);
                    itemBuilder.OpenElement(43, "div");
                    itemBuilder.AddAttribute(44, "class", "conversation-list");
                    itemBuilder.OpenElement(45, "div");
                    itemBuilder.AddAttribute(46, "class", "chat-avatar");
                    itemBuilder.OpenComponent<MudBlazor.MudAvatar>(47);
                    // In an external conversation the avatar uses the Primary colour; otherwise it
                    // uses the default colour.
                    itemBuilder.AddComponentParameter(48, "Color", ExternalConversation.StateValue ? MudBlazor.Color.Primary : MudBlazor.Color.Default);
                    itemBuilder.AddComponentParameter(49, "Size", MudBlazor.Size.Small);
                    itemBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(avatarBuilder =>
                    {
                        // Shows up to the first two characters of the bot name. For example,
                        // "Guru" gives "Gu", "A" gives "A", and an empty name gives "" because
                        // Math.Min caps the length at the string's size.
                        avatarBuilder.AddContent(51, message.ContactName.Substring(0, Math.Min(2, message.ContactName.Length)));
                    }));
                    itemBuilder.CloseComponent();
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(52, "\r\n                                    ");
                    itemBuilder.OpenElement(53, "div");
                    itemBuilder.AddAttribute(54, "class", "user-chat-content");
                    itemBuilder.OpenElement(55, "div");
                    itemBuilder.AddAttribute(56, "class", "ctext-wrap");
                    itemBuilder.OpenElement(57, "div");
                    itemBuilder.AddAttribute(58, "class", "ctext-wrap-content");
                    itemBuilder.OpenElement(59, "div");
                    itemBuilder.AddAttribute(60, "class", "mb-0 ctext-content");
                    // The text returned by SanityCheck.TransformHtml is wrapped in MarkupString,
                    // so Blazor inserts it as raw HTML instead of encoding it as text.
                    itemBuilder.AddContent(61, new MarkupString(SanityCheck.TransformHtml(message.Message)));
                    // While the answer is still streaming (Completed is false), a looping typing
                    // animation is appended under the partial text.
                    if (!message.Completed)
                    {
                        itemBuilder.AddMarkupContent(62, "<br>\r\n                                                        <lottie-player src=\"/assets/images/json/106181-chat-typing.json\" background=\"transparent\" speed=\"1\" style=\"width: 60px;\" loop autoplay></lottie-player>");
                    }
                    itemBuilder.OpenElement(63, "div");
                    itemBuilder.AddAttribute(64, "style", "float:right");
                    itemBuilder.OpenElement(65, "button");
                    itemBuilder.AddAttribute(66, "type", "button");
                    itemBuilder.AddAttribute(67, "tabindex", "0");
                    itemBuilder.AddAttribute(68, "class", "align-items-center");
                    // Like and dislike buttons open the same feedback modal and differ only in the
                    // positive flag: true here and false on the dislike button below.
                    itemBuilder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => ShowSaveFeedbackModal(message.Id, true))));
                    itemBuilder.AddMarkupContent(70, "<i class=\"bx bx-like ms-2 text-muted\"></i>");
                    itemBuilder.CloseElement();
                    itemBuilder.AddMarkupContent(71, "\r\n                                                        ");
                    itemBuilder.OpenElement(72, "button");
                    itemBuilder.AddAttribute(73, "type", "button");
                    itemBuilder.AddAttribute(74, "tabindex", "0");
                    itemBuilder.AddAttribute(75, "class", "align-items-center");
                    itemBuilder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => ShowSaveFeedbackModal(message.Id, false))));
                    itemBuilder.AddMarkupContent(77, "<i class=\"bx bx-dislike ms-2 text-muted\"></i>");
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                    // Source references go in a Bootstrap collapse panel. The button's
                    // data-bs-target "#sources-" + Id must equal the panel's id below, so each
                    // message toggles its own panel.
                    if (message.References.Any())
                    {
                        itemBuilder.AddMarkupContent(78, "<br>");
                        itemBuilder.OpenElement(79, "div");
                        itemBuilder.AddAttribute(80, "class", "accordion");
                        itemBuilder.AddAttribute(81, "id", "accordionExample");
                        itemBuilder.AddAttribute(82, "style", "min-width:500px");
                        itemBuilder.OpenElement(83, "div");
                        itemBuilder.AddAttribute(84, "class", "accordion-item");
                        itemBuilder.OpenElement(85, "h2");
                        itemBuilder.AddAttribute(86, "class", "accordion-header");
                        itemBuilder.AddAttribute(87, "id", "headingThree");
                        itemBuilder.OpenElement(88, "button");
                        itemBuilder.AddAttribute(89, "class", "accordion-button collapsed");
                        itemBuilder.AddAttribute(90, "type", "button");
                        itemBuilder.AddAttribute(91, "data-bs-toggle", "collapse");
                        itemBuilder.AddAttribute(92, "data-bs-target", "#sources-" + message.Id.ToString());
                        itemBuilder.AddAttribute(93, "aria-expanded", "false");
                        itemBuilder.AddAttribute(94, "aria-controls", "collapseThree");
                        itemBuilder.AddMarkupContent(95, "<i class=\"ri-attachment-2\"></i> Sources\r\n                                                                ");
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.AddMarkupContent(96, "\r\n                                                            ");
                        itemBuilder.OpenElement(97, "div");
                        itemBuilder.AddAttribute(98, "id", "sources-" + message.Id.ToString());
                        itemBuilder.AddAttribute(99, "class", "accordion-collapse collapse");
                        itemBuilder.AddAttribute(100, "aria-labelledby", "headingThree");
                        itemBuilder.AddAttribute(101, "data-bs-parent", "#accordionExample");
                        itemBuilder.OpenElement(102, "div");
                        itemBuilder.AddAttribute(103, "class", "accordion-body");
                        itemBuilder.OpenElement(104, "div");
                        itemBuilder.AddAttribute(105, "class", "d-flex d-flex-row");
                        foreach (var docRef in message.References)
                        {
                            itemBuilder.OpenElement(106, "div");
                            itemBuilder.AddAttribute(107, "class", "col-md-6");
                            itemBuilder.OpenElement(108, "div");
                            itemBuilder.AddAttribute(109, "class", "p-1 border-success border rounded-3");
                            itemBuilder.AddAttribute(110, "style", "padding-top: 5px; margin-top: 10px;margin-right:10px");
                            itemBuilder.OpenElement(111, "div");
                            itemBuilder.AddAttribute(112, "class", "d-flex align-items-center attached-file");
                            itemBuilder.AddMarkupContent(113, "<div class=\"flex-shrink-0 avatar-sm me-3 ms-0 attached-file-avatar\"><div class=\"avatar-title bg-soft-success text-success rounded-circle font-size-20\"><i class=\"ri-attachment-2\"></i></div></div>\r\n                                                                                        ");
                            itemBuilder.OpenElement(114, "div");
                            itemBuilder.AddAttribute(115, "class", "flex-grow-1 overflow-hidden");
                            itemBuilder.OpenElement(116, "div");
                            itemBuilder.AddAttribute(117, "class", "text-start");
                            itemBuilder.OpenElement(118, "h5");
                            itemBuilder.AddAttribute(119, "class", "font-size-14 mb-1");
                            itemBuilder.AddContent(120, docRef.Name);
                            itemBuilder.CloseElement();
                            // A page line is shown only for positive positions, so a Position of 0
                            // means no page is printed.
                            if (docRef.Position > 0d)
                            {
                                itemBuilder.OpenElement(121, "p");
                                itemBuilder.AddAttribute(122, "class", "text-muted text-truncate font-size-10 mb-0");
                                itemBuilder.AddContent(123, "Page: ");
                                itemBuilder.AddContent(124, docRef.Position);
                                itemBuilder.CloseElement();
                            }
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.AddMarkupContent(125, "\r\n                                                                                        ");
                            itemBuilder.OpenElement(126, "div");
                            itemBuilder.AddAttribute(127, "class", "flex-shrink-0 ms-4");
                            itemBuilder.OpenElement(128, "div");
                            itemBuilder.AddAttribute(129, "class", "d-flex gap-2 font-size-20 d-flex align-items-start");
                            itemBuilder.OpenElement(130, "div");
                            itemBuilder.OpenElement(131, "a");
                            itemBuilder.AddAttribute(132, "class", "text-muted pointer");
                            // Each download link captures its own docRef through the foreach
                            // variable, so clicking a card downloads that card's document.
                            itemBuilder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async _ => await DownloadSource(docRef.KnowledgeId, docRef.Name, docRef.Extension)));
                            itemBuilder.AddMarkupContent(134, "<i class=\"bx bxs-download\"></i>");
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                    }
                    // Detected personal-information entities are listed in a second collapse panel
                    // whose id is prefixed "personal-" plus the message id, so it cannot clash
                    // with the sources panel.
                    if (message.PersonalInformation.Any())
                    {
                        itemBuilder.AddMarkupContent(135, "<br>");
                        itemBuilder.OpenElement(136, "div");
                        itemBuilder.AddAttribute(137, "class", "accordion");
                        itemBuilder.AddAttribute(138, "id", "accordionExample");
                        itemBuilder.AddAttribute(139, "style", "min-width:500px");
                        itemBuilder.OpenElement(140, "div");
                        itemBuilder.AddAttribute(141, "class", "accordion-item");
                        itemBuilder.OpenElement(142, "h2");
                        itemBuilder.AddAttribute(143, "class", "accordion-header");
                        itemBuilder.AddAttribute(144, "id", "headingThree");
                        itemBuilder.OpenElement(145, "button");
                        itemBuilder.AddAttribute(146, "class", "accordion-button collapsed");
                        itemBuilder.AddAttribute(147, "type", "button");
                        itemBuilder.AddAttribute(148, "data-bs-toggle", "collapse");
                        itemBuilder.AddAttribute(149, "data-bs-target", "#personal-" + message.Id.ToString());
                        itemBuilder.AddAttribute(150, "aria-expanded", "false");
                        itemBuilder.AddAttribute(151, "aria-controls", "collapseThree");
                        itemBuilder.AddMarkupContent(152, "<i class=\"bx bxs-shield-x text-danger\"></i> Personally Identifiable Information\r\n                                                                ");
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.AddMarkupContent(153, "\r\n                                                            ");
                        itemBuilder.OpenElement(154, "div");
                        itemBuilder.AddAttribute(155, "id", "personal-" + message.Id.ToString());
                        itemBuilder.AddAttribute(156, "class", "accordion-collapse collapse");
                        itemBuilder.AddAttribute(157, "aria-labelledby", "headingThree");
                        itemBuilder.AddAttribute(158, "data-bs-parent", "#accordionExample");
                        itemBuilder.OpenElement(159, "div");
                        itemBuilder.AddAttribute(160, "class", "accordion-body");
                        itemBuilder.OpenElement(161, "div");
                        itemBuilder.AddAttribute(162, "class", "d-flex d-flex-row");
                        foreach (var entity in message.PersonalInformation)
                        {
                            itemBuilder.OpenElement(163, "span");
                            itemBuilder.AddAttribute(164, "class", "badge rounded-pill bg-danger");
                            itemBuilder.OpenElement(165, "b");
                            // Each entity becomes one red badge reading "Category: Text", with the
                            // category in bold.
                            itemBuilder.AddContent(166, entity.Category);
                            itemBuilder.CloseElement();
                            itemBuilder.AddContent(167, ": ");
                            itemBuilder.AddContent(168, entity.Text);
                            itemBuilder.CloseElement();
                        }
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                    }
                    // Actions are shown as cards inside links whose href is the action's
                    // Parameter. target="_blank" opens them in a new browser tab.
                    if (message.Actions.Any())
                    {
                        itemBuilder.AddMarkupContent(169, "<br>");
                        itemBuilder.OpenElement(170, "div");
                        itemBuilder.AddAttribute(171, "class", "accordion");
                        itemBuilder.AddAttribute(172, "id", "accordionActions");
                        itemBuilder.AddAttribute(173, "style", "min-width:500px");
                        itemBuilder.OpenElement(174, "div");
                        itemBuilder.AddAttribute(175, "class", "accordion-item");
                        itemBuilder.OpenElement(176, "h2");
                        itemBuilder.AddAttribute(177, "class", "accordion-header");
                        itemBuilder.AddAttribute(178, "id", "headingThree");
                        itemBuilder.OpenElement(179, "button");
                        itemBuilder.AddAttribute(180, "class", "accordion-button collapsed");
                        itemBuilder.AddAttribute(181, "type", "button");
                        itemBuilder.AddAttribute(182, "data-bs-toggle", "collapse");
                        itemBuilder.AddAttribute(183, "data-bs-target", "#actions-" + message.Id.ToString());
                        itemBuilder.AddAttribute(184, "aria-expanded", "false");
                        itemBuilder.AddAttribute(185, "aria-controls", "collapseThree");
                        itemBuilder.AddMarkupContent(186, "<i class=\"bx bx-analyse\"></i> Actions\r\n                                                                ");
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.AddMarkupContent(187, "\r\n                                                            ");
                        itemBuilder.OpenElement(188, "div");
                        itemBuilder.AddAttribute(189, "id", "actions-" + message.Id.ToString());
                        itemBuilder.AddAttribute(190, "class", "accordion-collapse collapse");
                        itemBuilder.AddAttribute(191, "aria-labelledby", "headingThree");
                        itemBuilder.AddAttribute(192, "data-bs-parent", "#accordionExample");
                        itemBuilder.OpenElement(193, "div");
                        itemBuilder.AddAttribute(194, "class", "accordion-body");
                        itemBuilder.OpenElement(195, "div");
                        itemBuilder.AddAttribute(196, "class", "d-flex d-flex-row");
                        foreach (var pluginAction in message.Actions)
                        {
                            itemBuilder.OpenElement(197, "div");
                            itemBuilder.AddAttribute(198, "class", "col-md-12");
                            itemBuilder.OpenElement(199, "a");
                            itemBuilder.AddAttribute(200, "href", pluginAction.Parameter);
                            itemBuilder.AddAttribute(201, "target", "_blank");
                            itemBuilder.OpenElement(202, "div");
                            itemBuilder.AddAttribute(203, "class", "p-1 border-success border rounded-3");
                            itemBuilder.AddAttribute(204, "style", "padding-top: 5px; margin-top: 10px;margin-right:10px");
                            itemBuilder.OpenElement(205, "div");
                            itemBuilder.AddAttribute(206, "class", "d-flex align-items-center attached-file");
                            itemBuilder.AddMarkupContent(207, "<div class=\"flex-shrink-0 avatar-sm me-3 ms-0 attached-file-avatar\"><div class=\"avatar-title bg-soft-success text-success rounded-circle font-size-20\"><i class=\"bx bx-analyse\"></i></div></div>\r\n                                                                                            ");
                            itemBuilder.OpenElement(208, "div");
                            itemBuilder.AddAttribute(209, "class", "flex-grow-1 overflow-hidden");
                            itemBuilder.OpenElement(210, "div");
                            itemBuilder.AddAttribute(211, "class", "text-start");
                            itemBuilder.OpenElement(212, "h5");
                            itemBuilder.AddAttribute(213, "class", "font-size-14 mb-1");
                            itemBuilder.AddContent(214, pluginAction.Action);
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                    }
                    // Alert boxes for a bot message with text come after the sources,
                    // personal-information and action panels, still inside ctext-wrap-content.
                    if (message.AlertMessages != null && message.AlertMessages.Any())
                    {
                        foreach (var alert in message.AlertMessages)
                        {
                            itemBuilder.OpenElement(215, "div");
                            itemBuilder.AddAttribute(216, "class", "alert alert-dark");
                            itemBuilder.AddAttribute(217, "role", "alert");
                            itemBuilder.OpenElement(218, "h4");
                            itemBuilder.AddAttribute(219, "class", "alert-heading");
                            itemBuilder.AddContent(220, alert.Type);
                            itemBuilder.CloseElement();
                            itemBuilder.AddMarkupContent(221, "\r\n                                                            ");
                            itemBuilder.OpenElement(222, "p");
                            itemBuilder.AddContent(223, alert.Value);
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }
                    }
                    // Closes ctext-wrap-content, so the dropdown that follows sits beside the
                    // message bubble inside ctext-wrap.
                    itemBuilder.CloseElement();
                    // The per-message menu with Save is omitted for external conversations,
                    // matching the ModalSaveMessage component, which is also only rendered in that
                    // case.
                    if (!ExternalConversation.StateValue)
                    {
                        itemBuilder.OpenElement(224, "div");
                        itemBuilder.AddAttribute(225, "class", "align-self-start message-box-drop dropdown");
                        itemBuilder.AddMarkupContent(226, "<button aria-haspopup=\"true\" class=\"btn btn-toggle dropdown-toggle\" aria-expanded=\"true\" data-bs-toggle=\"dropdown\"><i class=\"ri-more-2-fill\"></i></button>\r\n                                                    ");
                        itemBuilder.OpenElement(227, "div");
                        itemBuilder.AddAttribute(228, "tabindex", "-1");
                        itemBuilder.AddAttribute(229, "role", "menu");
                        itemBuilder.AddAttribute(230, "aria-hidden", "false");
                        itemBuilder.AddAttribute(231, "class", "dropdown-menu");
                        itemBuilder.AddAttribute(232, "data-popper-placement", "top-start");
                        itemBuilder.AddAttribute(233, "style", "position: absolute; inset: auto auto 0px 0px; transform: translate3d(0px, -43px, 0px);");
                        itemBuilder.OpenElement(234, "button");
                        itemBuilder.AddAttribute(235, "type", "button");
                        itemBuilder.AddAttribute(236, "tabindex", "0");
                        itemBuilder.AddAttribute(237, "class", "dropdown-item d-flex justify-content-between align-items-center");
                        itemBuilder.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => ShowSaveMessageModal(message.Id))));
                        itemBuilder.AddMarkupContent(239, "Save <i class=\"bx bx-save ms-2 text-muted\"></i>");
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                        itemBuilder.CloseElement();
                    }
                    itemBuilder.CloseElement();
                    // Suggested follow-up questions become clickable badges, and at most the first
                    // four are shown. The foreach variable gives each badge's click handler its
                    // own question.
                    if (message.NextQuestions.Any())
                    {
                        itemBuilder.OpenElement(240, "div");
                        itemBuilder.AddAttribute(241, "style", "margin-bottom:20px; color: #fff");
                        itemBuilder.AddMarkupContent(242, "\r\n                                                Next Questions:\r\n                                                <br>");
                        foreach (var question in message.NextQuestions.Take(4))
                        {
                            itemBuilder.OpenElement(243, "span");
                            itemBuilder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => ClickPromptNextQuestion(question))));
                            itemBuilder.AddAttribute(245, "class", "badge badge-success");
                            itemBuilder.AddAttribute(246, "style", "color: #000;background-color: #8f9198; margin-right:10px;font-size:14px; cursor: pointer;margin-top:5px");
                            itemBuilder.AddContent(247, question);
                            itemBuilder.CloseElement();
                        }
                        itemBuilder.CloseElement();
                    }
                    itemBuilder.OpenElement(248, "div");
                    itemBuilder.AddAttribute(249, "class", "conversation-name");
                    itemBuilder.AddContent(250, message.ContactName);
                    itemBuilder.AddMarkupContent(251, "\r\n                                            ");
                    itemBuilder.OpenElement(252, "small");
                    itemBuilder.AddAttribute(253, "class", "text-muted mb-0 ms-2");
                    // CreatedAt is formatted as a 24-hour clock time with no time-zone conversion.
                    // Greeting messages store DateTime.UtcNow, so theirs shows UTC.
                    itemBuilder.AddContent(254, message.CreatedAt.ToString("HH:mm:ss"));
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                }
            }
            // User messages are right-aligned with a fixed avatar image. Their text goes through
            // AddContent and is therefore HTML-encoded, unlike bot text.
            if (message.AuthorType == ContactType.User)
            {
                itemBuilder.OpenElement(255, "li");
                itemBuilder.AddAttribute(256, "class", "chat-list right");
                itemBuilder.AddAttribute(257, "id", message.Id);
                itemBuilder.AddElementReferenceCapture(258, value => receivedMessageRef = value);
                itemBuilder.OpenElement(259, "div");
                itemBuilder.AddAttribute(260, "class", "conversation-list");
                itemBuilder.AddMarkupContent(261, "<div class=\"chat-avatar\"><img src=\"assets/images/users/User-avatar.svg.png\" alt class=\"profile-user rounded-circle\"></div>\r\n                                ");
                itemBuilder.OpenElement(262, "div");
                itemBuilder.AddAttribute(263, "class", "user-chat-content");
                itemBuilder.OpenElement(264, "div");
                itemBuilder.AddAttribute(265, "class", "ctext-wrap");
                itemBuilder.OpenElement(266, "div");
                itemBuilder.AddAttribute(267, "class", "ctext-wrap-content");
                itemBuilder.OpenElement(268, "p");
                itemBuilder.AddAttribute(269, "class", "mb-0 ctext-content");
                itemBuilder.AddContent(270, message.Message);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
                // The user-side menu offers Save Prompt Template instead of Save, and is likewise
                // hidden for external conversations.
                if (!ExternalConversation.StateValue)
                {
                    itemBuilder.OpenElement(271, "div");
                    itemBuilder.AddAttribute(272, "class", "align-self-start message-box-drop dropdown");
                    itemBuilder.AddMarkupContent(273, "<button aria-haspopup=\"true\" class=\"btn btn-toggle dropdown-toggle\" aria-expanded=\"true\" data-bs-toggle=\"dropdown\"><i class=\"ri-more-2-fill\"></i></button>\r\n                                                ");
                    itemBuilder.OpenElement(274, "div");
                    itemBuilder.AddAttribute(275, "tabindex", "-1");
                    itemBuilder.AddAttribute(276, "role", "menu");
                    itemBuilder.AddAttribute(277, "aria-hidden", "false");
                    itemBuilder.AddAttribute(278, "class", "dropdown-menu");
                    itemBuilder.AddAttribute(279, "data-popper-placement", "top-start");
                    itemBuilder.AddAttribute(280, "style", "position: absolute; inset: auto auto 0px 0px; transform: translate3d(0px, -43px, 0px);");
                    itemBuilder.OpenElement(281, "button");
                    itemBuilder.AddAttribute(282, "type", "button");
                    itemBuilder.AddAttribute(283, "tabindex", "0");
                    itemBuilder.AddAttribute(284, "class", "dropdown-item d-flex justify-content-between align-items-center");
                    itemBuilder.AddAttribute(285, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => ShowSavePromptTemplate(message.Id))));
                    itemBuilder.AddMarkupContent(286, "Save Prompt Template <i class=\"bx bx-save ms-2 text-muted\"></i>");
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                }
                itemBuilder.CloseElement();
                itemBuilder.AddMarkupContent(287, "\r\n                                    ");
                itemBuilder.OpenElement(288, "div");
                itemBuilder.AddAttribute(289, "class", "conversation-name");
                itemBuilder.AddMarkupContent(290, "<span class=\"me-1 text-muted\"><i class=\"bx bx-check-double bx-check\"></i></span>");
                itemBuilder.OpenElement(291, "small");
                itemBuilder.AddAttribute(292, "class", "text-muted mb-0 me-2");
                itemBuilder.AddContent(293, message.CreatedAt.ToString("HH:mm:ss"));
                itemBuilder.CloseElement();
                // The markup inserts the literal label "You" after the timestamp instead of the
                // author's ContactName.
                itemBuilder.AddMarkupContent(294, "You\r\n                                    ");
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Closes the offset div; the modals that follow are rendered inside simplebar-mask,
        // outside the scrolled list.
        builder.CloseElement();
        if (!ExternalConversation.StateValue)
        {
            builder.OpenComponent<Modals.ModalSaveMessage>(295);
            builder.AddComponentReferenceCapture(296, value => ModalSaveMessage = (Modals.ModalSaveMessage)value);
            builder.CloseComponent();
            builder.AddMarkupContent(297, "\r\n    ");
            builder.OpenComponent<Modals.ModalSavePromptTemplate>(298);
            builder.AddComponentReferenceCapture(299, value => ModalSavePromptTemplate = (Modals.ModalSavePromptTemplate)value);
            builder.CloseComponent();
        }
        // The feedback modal is rendered in every mode because the like/dislike buttons are shown
        // for external conversations too.
        builder.OpenComponent<Modals.ModalSaveFeedback>(300);
        builder.AddComponentReferenceCapture(301, value => ModalSaveFeedback = (Modals.ModalSaveFeedback)value);
        builder.CloseComponent();
        builder.CloseElement();
        // The remaining static markup is the SimpleBar placeholder and hidden horizontal and
        // vertical scroll tracks, which complete the structure the scroll script works on.
        builder.AddMarkupContent(302, "\r\n\r\n\r\n<div class=\"simplebar-placeholder\" style=\"width: auto; height: 148px;\"></div>");
        builder.CloseElement();
        builder.AddMarkupContent(303, "\r\n");
        builder.AddMarkupContent(304, "<div class=\"simplebar-track simplebar-horizontal\" style=\"visibility: hidden;\"><div class=\"simplebar-scrollbar\" style=\"width: 0px; display: none;\"></div></div>\r\n");
        builder.AddMarkupContent(305, "<div class=\"simplebar-track simplebar-vertical\" style=\"visibility: hidden;\"><div class=\"simplebar-scrollbar\" style=\"height: 0px; display: none;\"></div></div>");
        builder.CloseElement();
    }

    /// <summary>
    /// Runs after the synchronous OnInitialized, so the state handlers are already attached when
    /// the first list load happens. The dynamic JS import loads the conversation page script before
    /// messages are loaded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await JsRuntime.InvokeVoidAsync("import", "/assets/js/pages/chat-conversation.js");
        await UpdateMessageList();
    }

    protected override void OnInitialized()
    {
        // Bot changes and message changes both rebuild Messages, because either can change which
        // messages belong to the current bot. Dispose removes exactly these three handlers, so any
        // handler added here needs a matching removal there.
        ContactBotStateServices.OnStateChanged += HandleMessagesStateChanged;
        ChatMessagesStateService.OnStateChanged += HandleMessagesStateChanged;
        // Playground changes only re-render with the existing Messages and do not refilter them.
        PlaygroundStateService.OnStateChanged += HandleStateChanged;
    }

    /// <summary>
    /// Must be async void to match the event's void-returning handler signature. The event raiser
    /// therefore does not wait for the list update to finish.
    /// </summary>
    private async void HandleMessagesStateChanged()
    {
        await UpdateMessageList();
    }

    /// <summary>
    /// Looks across all stored messages for a greeting belonging to the current bot. Since
    /// UpdateMessageList runs this on every state change, this check is what keeps later calls from
    /// adding another greeting once one is present in Messages.
    /// </summary>
    public async Task VerifyGreeting()
    {
        var hasGreeting = ChatMessagesStateService.Messages.Any(x => x.ContactUserId == ContactBotStateServices.Bot.Id && x.IsGreeting);
        if (!hasGreeting)
        {
            // A greeting is added only when the bot has greetings enabled and its greeting text is
            // non-empty. Otherwise the conversation simply starts with no bot message.
            if (ContactBotStateServices.Bot.GreetingEnabled && !string.IsNullOrEmpty(ContactBotStateServices.Bot.GreetingMessage))
            {
                var greetingMessage = ContactBotStateServices.Bot.GreetingMessage;
                // The fresh Guid serves as both the message Id and, as a string, its PartitionKey.
                var greetingGuid = Guid.NewGuid();
                await AddGreetingMessage(greetingMessage, ContactBotStateServices.Bot, greetingGuid, true);
            }
        }
    }

    /// <summary>
    /// Builds a complete bot-authored ChatMsg marked IsGreeting, so VerifyGreeting can recognise it
    /// later. It is stamped with UTC time and passed to the chat-message state service.
    /// </summary>
    private async Task AddGreetingMessage(string message, ContactBot bot, Guid greetingId, bool completed)
    {
        await ChatMessagesStateService.Add(new ChatMsg
        {
            TenantId = bot.TenantId,
            TenantName = bot.TenantName,
            ContactName = bot.Name,
            ContactUserId = bot.Id,
            Message = message,
            AuthorType = ContactType.Bot,
            ContactType = ContactType.Bot,
            CreatedAt = DateTime.UtcNow,
            IsGreeting = true,
            Completed = completed,
            Id = greetingId,
            PartitionKey = greetingId.ToString(),
            Playground = false
        });
    }

    /// <summary>
    /// VerifyGreeting runs first so that a newly added greeting is already in the state service
    /// when the filter copies this bot's messages. InvokeAsync marshals StateHasChanged onto the
    /// renderer's context, since this method is reached from state-change events.
    /// </summary>
    private async Task UpdateMessageList()
    {
        await VerifyGreeting();
        Messages = ChatMessagesStateService?.Messages.Where(x => x.ContactUserId == ContactBotStateServices.Bot.Id).ToList();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The state service returns the file as a base64 string, which the JS function DownloadFile
    /// saves under the name plus extension. For example, "manual" and "pdf" give "manual.pdf".
    /// </summary>
    private async Task DownloadSource(Guid docRefKnowledgeId, string fileName, string extension)
    {
        var base64String = await KnowledgeBaseStateService.DownloadFile(docRefKnowledgeId,false);
        await JsRuntime.InvokeVoidAsync("DownloadFile", base64String, fileName + "." + extension);
    }

    /// <summary>
    /// Clicking a suggested question hands its text to the prompt-input state service instead of
    /// sending it directly.
    /// </summary>
    private void ClickPromptNextQuestion(string prompt)
    {
        ChangePromptInputStateServices.ChangePrompt(prompt);
    }

    /// <summary>
    /// Fills a fresh bookmark with the bot message, the prompt it answered (found through the
    /// message's PromptId), and bot, tenant and user details before opening the modal. When the
    /// message or its prompt is not in Messages, the modal is not opened.
    /// </summary>
    private async Task ShowSaveMessageModal(Guid messageId)
    {
        ModalSaveMessage.message = new ChatMsgBookmark();
        var message = Messages.FirstOrDefault(x => x.Id == messageId);
        var prompt = Messages.FirstOrDefault(x => x.Id == message.PromptId);
        if (message == null || prompt == null)
        {
            return;
        }
        ModalSaveMessage.message.Message = message;
        ModalSaveMessage.message.Prompt = prompt;
        ModalSaveMessage.message.ContactBotId = ContactBotStateServices.Bot.Id;
        ModalSaveMessage.message.BotName = ContactBotStateServices.Bot.Name;
        ModalSaveMessage.message.TenantId = ContactBotStateServices.Bot.TenantId;
        // Unlike the feedback and prompt-template paths, the email is read from
        // GetAuthenticatedUser() with no "anonymous" fallback.
        ModalSaveMessage.message.UserEmail = AuthStateServices.GetAuthenticatedUser().Email;
        await ModalSaveMessage.Instance.Open();
    }

    /// <summary>
    /// Uses the "anonymous" email when there is no authenticated user or the user has no email. The
    /// prompt is whatever FirstOrDefault finds and may be null; the modal opens in either case.
    /// </summary>
    private async Task ShowSaveFeedbackModal(Guid messageId, bool positive)
    {
        var user = AuthStateServices.GetAuthenticatedUser();
        var email = user?.Email ?? "anonymous";
        ModalSaveFeedback.message = new ChatMsgFeedback();
        var message = Messages.FirstOrDefault(x => x.Id == messageId);
        var prompt = Messages.FirstOrDefault(x => x.Id == message.PromptId);
        ModalSaveFeedback.message.Message = message;
        ModalSaveFeedback.message.Prompt = prompt;
        ModalSaveFeedback.message.ContactBotId = ContactBotStateServices.Bot.Id;
        ModalSaveFeedback.message.BotName = ContactBotStateServices.Bot.Name;
        ModalSaveFeedback.message.TenantId = ContactBotStateServices.Bot.TenantId;
        ModalSaveFeedback.message.TenantName = ContactBotStateServices.Bot.TenantName;
        ModalSaveFeedback.message.UserEmail = email;
        // Records which button was pressed: true for like, false for dislike.
        ModalSaveFeedback.message.PositiveComment = positive;
        await ModalSaveFeedback.Instance.Open();
    }

    /// <summary>
    /// Invoked from a user message's menu, so messageId here identifies the user's own prompt text.
    /// That text is copied into MessageContent, and the related message is looked up through
    /// PromptId.
    /// </summary>
    private async Task ShowSavePromptTemplate(Guid messageId)
    {
        var user = AuthStateServices.GetAuthenticatedUser();
        var email = user?.Email ?? "anonymous";
        ModalSavePromptTemplate.message = new ChatMsgPromptTemplate();
        var message = Messages.FirstOrDefault(x => x.Id == messageId);
        var prompt = Messages.FirstOrDefault(x => x.Id == message.PromptId);
        ModalSavePromptTemplate.message.Message = message;
        ModalSavePromptTemplate.message.Prompt = prompt;
        ModalSavePromptTemplate.message.ContactBotId = ContactBotStateServices.Bot.Id;
        ModalSavePromptTemplate.message.BotName = ContactBotStateServices.Bot.Name;
        ModalSavePromptTemplate.message.TenantId = ContactBotStateServices.Bot.TenantId;
        ModalSavePromptTemplate.message.TenantName = ContactBotStateServices.Bot.TenantName;
        ModalSavePromptTemplate.message.UserEmail = email;
        ModalSavePromptTemplate.message.MessageContent = message.Message;
        await ModalSavePromptTemplate.Instance.Open();
    }

    /// <summary>
    /// Re-renders without rebuilding Messages. InvokeAsync keeps StateHasChanged on the renderer's
    /// context when the playground event fires from elsewhere.
    /// </summary>
    public void HandleStateChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes the same three handlers added in OnInitialized, so state services no longer call
    /// into a disposed component.
    /// </summary>
    public void Dispose()
    {
        ContactBotStateServices.OnStateChanged -= HandleMessagesStateChanged;
        ChatMessagesStateService.OnStateChanged -= HandleMessagesStateChanged;
        PlaygroundStateService.OnStateChanged -= HandleStateChanged;
    }
}
