/*
 * Lists the current tenant's users. Users are sorted by name and grouped under their first
 * character. Each user gets Remove and Edit options only when the "Create Users" claim is allowed.
 * On init it fetches the users into UserListState, showing a loading skeleton meanwhile, then
 * subscribes to the state so changes from search or deletion re-render it. Deleting calls the API
 * first and then removes the user from both the full and filtered lists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Users.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using ItemOptionComponents = Pelvonor.Product.Guru.Chat.Shared.Component.ItemOption;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.Areas.UsersList;

public class UsersList : UsersBaseStateServices, IDisposable
{
    /// <summary>
    /// One claim gates both the header's add button and the per-user option menus.
    /// </summary>
    private const string CreateUsersClaim = "Create Users";

    [Inject] private ClaimsChecker ClaimsChecker { get; set; }
    
    private List<User> _users = [];
    private bool IsLoading { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The header is hidden while loading, so the add button cannot be used before the list
        // exists.
        if (!IsLoading)
        {
            builder.OpenComponent<ListSeparator>(0);
            builder.AddComponentParameter(1, "Title", "Users");
            builder.AddComponentParameter(2, "ShowButton", ClaimsChecker.IsAllowed(new[] { CreateUsersClaim }));
            builder.AddComponentParameter(3, "HandleButton", new Action(OpenAddUserModal));
            builder.CloseComponent();
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "chat-message-list");
        builder.OpenElement(6, "div");

        if (IsLoading)
        {
            builder.OpenComponent<LoadingSkeleton>(7);
            builder.CloseComponent();
        }
        else if (UserListState.UserList.Any())
        {
            // The emptiness check uses UserList, but the groups come from FilteredUserList. A
            // search with no match therefore renders an empty container. Every Name must be
            // non-empty, because Name[0] is indexed. Grouping is case-sensitive: "alice", "anna"
            // and "Bob" give the groups 'a' and 'B'.
            var groups = UserListState.FilteredUserList
                .OrderBy(x => x.Name)
                .GroupBy(x => x.Name[0]);

            foreach (var group in groups)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "contact-list-title");
                builder.AddContent(10, group.Key);
                builder.CloseElement();

                builder.OpenElement(12, "ul");
                builder.AddAttribute(13, "class", "list-unstyled contact-list");
                builder.AddAttribute(14, "id", "usersList");
                foreach (var user in group)
                {
                    builder.OpenComponent<Item>(15);
                    builder.AddComponentParameter(16, "Text", user.Name);
                    builder.AddComponentParameter(17, "HideAvatar", false);
                    // foreach creates a fresh user variable per iteration, so each item's fragment
                    // and its option actions bind to their own user.
                    builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => RenderUserOptions(content, user)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderUserOptions(RenderTreeBuilder builder, User user)
    {
        // Without the claim, the item's ChildContent renders nothing, so no option menu appears.
        if (!ClaimsChecker.IsAllowed(new[] { CreateUsersClaim }))
        {
            return;
        }

        builder.OpenComponent<ItemOptionComponents.ItemOption>(19);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(options =>
        {
            options.OpenComponent<ItemOptionComponents.ItemOptionButton>(21);
            options.AddComponentParameter(22, "Text", "Remove");
            options.AddComponentParameter(23, "Icon", "bx-trash");
            options.AddComponentParameter(24, "Action", new Func<Task>(() => HandleDeleteUser(user)));
            options.CloseComponent();

            options.OpenComponent<ItemOptionComponents.ItemOptionButton>(26);
            options.AddComponentParameter(27, "Text", "Edit");
            options.AddComponentParameter(28, "Icon", "bx-edit");
            options.AddComponentParameter(29, "Action", new Func<Task>(() => OpenEditUserModal(user)));
            options.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Set before the await, so the render Blazor performs when initialization yields shows the
        // skeleton.
        IsLoading = true;
        UserListState.UserList = await UserApiServices.GetByTenant();
        UserListState.OnStateChanged += UpdatePage;
        // The filter starts as the same instance as the full list, which is the same state a blank
        // search produces.
        UserListState.FilteredUserList = UserListState.UserList;
        IsLoading = false;
    }

    private void UpdatePage()
    {
        _users = UserListState.UserList;
        StateHasChanged();
    }

    private void OpenAddUserModal()
    {
        CreateUserModalStateService.NotifyChanged();
    }

    /// <summary>
    /// The edit flow is driven only by placing the user in EditUserModalStateService.
    /// </summary>
    private Task OpenEditUserModal(User user)
    {
        EditUserModalStateService.StateValue = user;
        return Task.CompletedTask;
    }

    private async Task HandleDeleteUser(User user)
    {
        // The lists are changed only after the delete call completes. If the call throws, the user
        // stays in both lists.
        await UserApiServices.Delete(user.Email, AuthStateServices.GetAuthenticatedUser().CurrentTenantId);
        UserListState.UserList.Remove(user);
        // The filtered list may be the same instance as UserList. In that case this Remove finds
        // nothing and returns false harmlessly.
        UserListState.FilteredUserList.Remove(user);
        // This raises OnStateChanged, which runs UpdatePage here and re-renders the list.
        UserListState.NotifyChanged();
    }

    public void Dispose()
    {
        UserListState.OnStateChanged -= UpdatePage;
    }
}
