/*
 * Drives a server-paged MudBlazor user table. HandleServerData turns the table's state plus the
 * current search text into a pagination request, fetches one page through IUserApiServices, and
 * returns the total count with that page's users. Searching, deleting and every OnStateChanged
 * event from UserManagementTableState make the table fetch again. The event handler is attached on
 * initialization and detached in Dispose. The add, edit and import actions only notify or set
 * shared state services and do no work here.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Users.BaseStateServices;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Components;

public partial class UsersTable : UsersBaseStateServices, IDisposable
{
    [Inject] private IUserApiServices _userApiServices { get; set; }
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }

    private bool dense = false;
    private bool striped = false;
    private bool bordered = false;
    private string searchString;
    private bool fixed_header = true;
    private bool hover = true;
    private List<User> documents = new List<User>();
    private BuiltDocument selectedDocument = default!;
    private bool _loadedHubEvents = false;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render, so the rows-per-page setting is reapplied each time, and a
        // zero pageSize becomes 10 first.
        if (pageSize == 0)
        {
            pageSize = 10;
        }

        Table.SetRowsPerPage(pageSize);
        await base.OnAfterRenderAsync(firstRender);
    }


    protected override async Task OnInitializedAsync()
    {
        UserManagementTableState.OnStateChanged += ReloadData;
    }

    private async Task<TableData<User>> HandleServerData(TableState state, CancellationToken cancellationToken)
    {
        var pagination = state.Cast<TableState, TablePaginationState>();
        pagination.SearchText = searchString;
        // A positive size from the table wins and is stored; for example, 25 sets both values to
        // 25, while 0 falls back to the stored pageSize.
        if (state.PageSize > 0)
        {
            pagination.PageSize = state.PageSize;
            pageSize = state.PageSize;
        }
        else
        {
            pagination.PageSize = pageSize;
        }

        // Only positive page numbers are recorded, so page 0 leaves currentPageNumber unchanged.
        if (state.Page > 0)
        {
            currentPageNumber = state.Page;
        }

        (int TotalCount, List<User>? Elements) users = (await _userApiServices.GetUsersPaginated(pagination)).ToValueTuple();

        return new TableData<User>()
        {
            TotalItems = users.TotalCount,
            Items = users.Elements
        };
    }

    private void OpenAddUserModal()
    {
        CreateUserModalStateService?.NotifyChanged();
    }

    private async Task OpenEditUserModal(User user)
    {
        EditUserModalStateService.StateValue = user;
    }

    private async Task HandleDeleteUser(User user)
    {
        await UserApiServices.Delete(user.Email, AuthStateServices.GetAuthenticatedUser().CurrentTenantId);
        // The delete is awaited before the reload starts, and the reload's task is not awaited.
        _ = Table.ReloadServerData();
    }

    private void OnSearch(string text)
    {
        // HandleServerData reads searchString, so it must be set before the reload.
        searchString = text;
        _ = Table.ReloadServerData();
    }

    private void ReloadData()
    {
        _ = Table.ReloadServerData();
    }

    private async Task HandleOpenImportModal()
    {
        ImportUserModalStateService?.NotifyChanged();
    }

    public void Dispose()
    {
        UserManagementTableState.OnStateChanged -= ReloadData;
    }

    private int currentPage = 0;
    public int pageSize = 10;
    public int currentPageNumber = 0;
    private MudTable<User> Table;
}
