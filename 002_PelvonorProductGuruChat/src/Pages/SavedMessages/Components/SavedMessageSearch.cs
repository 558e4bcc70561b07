/*
 * Filters the shared saved-message list by name from a search bar. HandleSearch writes its result
 * to MessagesFiltered on the list state, which the list component renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.SavedMessages.BaseStateServices;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages.Components;

public class SavedMessageSearch : SavedMessagesBaseStatesServices
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = default!;

    /// <summary>
    /// Blank or whitespace input restores the full list object. Otherwise the match is a
    /// case-insensitive substring test on Name, so "Rep" matches "Weekly report".
    /// </summary>
    void HandleSearch(string search)
    {
        if (string.IsNullOrEmpty(search) || string.IsNullOrWhiteSpace(search))
        {
            SavedMessagesListState.MessagesFiltered = SavedMessagesListState.Messages;
            return;
        }

        search = search.ToLower();
        SavedMessagesListState.MessagesFiltered = SavedMessagesListState.Messages.Where(x => x.Name.ToLower().Contains(search)).ToList();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {

        __builder.OpenComponent<Shared.Component.SearchBar>(0);
        __builder.AddComponentParameter(1, "InputId", "saved-message-search-bar");
        __builder.AddComponentParameter(2, "PlaceHolder", "Search Message");
        __builder.AddComponentParameter(3, "OnSearch", (Action<string>)(search => { HandleSearch(search); }));
        __builder.CloseComponent();
    }
}
