/*
 * Filters the shared user list from a SearchBar. Each search writes either the full list or a
 * case-insensitive name/email substring match into UserListState.FilteredUserList. UsersList reads
 * that list when it renders groups.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Users.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.Areas.UsersList.Search;

public class UserSearch : UsersBaseStateServices
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SearchBar>(0);
        builder.AddComponentParameter(1, "InputId", "searchBotUser");
        builder.AddComponentParameter(2, "OnSearch", new Action<string>(HandleSearch));
        builder.AddComponentParameter(3, "PlaceHolder", "Search user...");
        builder.CloseComponent();
    }

    private void HandleSearch(string search)
    {
        // IsNullOrWhiteSpace already covers null and empty. A blank or spaces-only query resets
        // the filter to the very same list instance.
        if (string.IsNullOrEmpty(search) || string.IsNullOrWhiteSpace(search))
        {
            UserListState.FilteredUserList = UserListState.UserList;
            return;
        }

        // Both the query and the fields are lowered, so "ANN" matches the name "Joanna" or the
        // email "anne@…".
        search = search.ToLower();
        UserListState.FilteredUserList = UserListState.UserList
            .Where(x => x.Name.ToLower().Contains(search) || x.Email.ToLower().Contains(search))
            .ToList();
    }
}
