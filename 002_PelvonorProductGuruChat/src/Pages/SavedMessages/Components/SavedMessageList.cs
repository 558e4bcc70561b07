/*
 * Lists the user's saved chat bookmarks grouped by bot name, and lets each one be selected,
 * removed or edited. On init it fetches the bookmarks from ChatMsgBookmarkApi and stores them as
 * both Messages and MessagesFiltered on the shared list state. It then re-renders when that list
 * state or the selected-message state raises OnStateChanged. Rendering reads MessagesFiltered, so
 * a search component that replaces that list changes what is shown here. Delete goes to the API
 * first and touches local state only on success. Dispose detaches both handlers.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Modals;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Domain;
using static Pelvonor.Product.Guru.Chat.Shared.Component.ItemOption.ItemOptionButton;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Components;

public class SavedMessageList : SavedMessagesBaseStatesServices, IDisposable
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = default!;

    /// <summary>
    /// True until the first API fetch completes; while set, the separator is hidden and skeleton
    /// rows are drawn instead of messages.
    /// </summary>
    bool IsLoading { get; set; }

    List<ChatMsgBookmark> _messages = new();
    /// <summary>
    /// This placeholder is replaced by the rendered modal through the reference capture at the end
    /// of BuildRenderTree.
    /// </summary>
    [AllowNull] ModalEditMessage _editMessageModal = new();

    /// <summary>
    /// Handlers are stored so Dispose can remove the same delegate instances it subscribed.
    /// </summary>
    Action? _onMessagesChanged;
    Action? _onSelectedChanged;

    protected override async Task OnInitializedAsync()
    {
        IsLoading = true;
        _onMessagesChanged = async () => { await UpdatePage(); };
        _onSelectedChanged = async () => { await InvokeAsync(StateHasChanged); };
        // Subscriptions are made before the fetch, so state changes raised while the API call is
        // pending still reach this component.
        SavedMessagesListState.OnStateChanged += _onMessagesChanged;
        SelectedSavedMessageState.OnStateChanged += _onSelectedChanged;
        _messages = await ChatMsgBookmarkApi.Get();
        // Both properties are set to the same list object, so until something assigns a new
        // MessagesFiltered, a removal from one is seen through the other.
        SavedMessagesListState.Messages = _messages;
        SavedMessagesListState.MessagesFiltered = _messages;
        IsLoading = false;
    }

    async Task UpdatePage()
    {
        // Only Messages is copied locally; rendering itself reads MessagesFiltered from the state.
        _messages = SavedMessagesListState.Messages;
        await InvokeAsync(StateHasChanged);
    }

    async Task SelectMessage(ChatMsgBookmark message)
    {
        // Only stores the selection; HandleActive reads it back to mark the matching item when the
        // list next renders.
        SelectedSavedMessageState.StateValue = message;
    }

    async Task HandleDeleteMessage(ChatMsgBookmark message)
    {
        // A false result from the API leaves the lists and selection untouched.
        if (await ChatMsgBookmarkApi.Delete(message.Id) == false) return;

        SavedMessagesListState.Messages.Remove(message);
        // When both properties point to the same list, this second Remove finds nothing and
        // returns false, which is harmless.
        SavedMessagesListState.MessagesFiltered.Remove(message);

        // Clears the selection only if the removed bookmark was the selected one, matched by Id
        // rather than by reference.
        if (SelectedSavedMessageState.StateValue is not null && SelectedSavedMessageState.StateValue.Id == message.Id)
        {
            SelectedSavedMessageState.StateValue = null;
        }

        SavedMessagesListState.NotifyChanged();
    }

    /// <summary>
    /// Compares by Id, so an equal bookmark held as a different object still shows as active.
    /// </summary>
    bool HandleActive(ChatMsgBookmark message)
    {
        if (SelectedSavedMessageState.StateValue is null) return false;
        return SelectedSavedMessageState.StateValue.Id == message.Id;
    }

    void ShowEditMessageModal(ChatMsgBookmark message)
    {
        _editMessageModal.message = message;
        // Depends on _editMessageModal having been replaced by the rendered instance; the message
        // is assigned before Open so the modal has it when it shows.
        _editMessageModal.Instance.Open();
    }

    public void Dispose()
    {
        SavedMessagesListState.OnStateChanged -= _onMessagesChanged;
        SelectedSavedMessageState.OnStateChanged -= _onSelectedChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!IsLoading)
        {
            __builder.OpenComponent<ListSeparator>(0);
            __builder.AddComponentParameter(1, "Title", "Saved Messages");
            __builder.AddComponentParameter(2, "ShowButton", false);
            __builder.CloseComponent();
        }

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "chat-message-list");
        __builder.OpenElement(5, "div");

        if (IsLoading)
        {
            // Ten identical skeleton rows share sequence number 6; this is valid because they are
            // all emitted by the same line in a loop.
            for (var j = 0; j < 10; j++)
            {
                __builder.OpenComponent<LoadingSkeleton>(6);
                __builder.CloseComponent();
            }
        }

        else if (SavedMessagesListState.MessagesFiltered.Any())
        {
            // Sorting before grouping keeps the newest-first order inside each group and orders
            // groups by their newest message. For example, A(bot X, day 3), B(bot Y, day 2) and
            // C(bot X, day 1) give group X [A, C] then group Y [B].
            foreach (var group in SavedMessagesListState.MessagesFiltered
                            .OrderByDescending(x => x.CreatedAt)
                            .GroupBy(x => x.BotName))
            {
                __builder.OpenComponent<ListTitle>(7);
                __builder.AddAttribute(8, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.AddContent(9, group.Key.ToUpper());
                }
                ));
                __builder.CloseComponent();

                __builder.AddMarkupContent(10, "\r\n                ");
                __builder.OpenElement(11, "ul");
                __builder.AddAttribute(12, "class", "list-unstyled contact-list");
                __builder.AddAttribute(13, "id", "usersList");

                foreach (var savedMessage in group)
                {
                    __builder.OpenComponent<Item>(14);
                    __builder.AddComponentParameter(15, "Text", savedMessage.Name);
                    __builder.AddComponentParameter(16, "HideAvatar", true);
                    // Each foreach iteration gets its own savedMessage variable, so every item's
                    // callbacks act on its own bookmark.
                    __builder.AddComponentParameter(17, "OnSelect", (Func<Task>)(async () => await SelectMessage(savedMessage)));
                    __builder.AddComponentParameter(18, "Active", HandleActive(savedMessage));

                    __builder.AddAttribute(19, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        __builder2.OpenComponent<Shared.Component.ItemOption.ItemOption>(20);

                        __builder2.AddAttribute(21, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            __builder3.OpenComponent<Shared.Component.ItemOption.ItemOptionButton>(22);
                            __builder3.AddComponentParameter(23, "Text", "Remove");
                            __builder3.AddComponentParameter(24, "Icon", "bx-trash");
                            __builder3.AddComponentParameter(25, "Action", (Func<Task>)(async () => await HandleDeleteMessage(savedMessage)));
                            __builder3.CloseComponent();

                            __builder3.AddMarkupContent(26, "\r\n                                ");
                            __builder3.OpenComponent<Shared.Component.ItemOption.ItemOptionButton>(27);
                            __builder3.AddComponentParameter(28, "Text", "Edit");
                            __builder3.AddComponentParameter(29, "Icon", "bx-edit");
                            __builder3.AddComponentParameter(30, "Action", (Func<Task>)(async () => { ShowEditMessageModal(savedMessage); }));
                            __builder3.CloseComponent();
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                    ));
                    __builder.CloseComponent();
                }
                // Closes the per-group list; the next group opens a new title and list.
                __builder.CloseElement();
            }
        }

        // Closes the inner and then the outer chat-message-list div opened before the loading
        // check.
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(31, "\r\n\r\n");
        __builder.OpenComponent<ModalEditMessage>(32);
        __builder.AddComponentReferenceCapture(33, (__value) => { _editMessageModal = (ModalEditMessage)__value; });
        __builder.CloseComponent();
    }
}
