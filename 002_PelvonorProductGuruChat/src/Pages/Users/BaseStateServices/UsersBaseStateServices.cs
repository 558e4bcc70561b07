/*
 * Base for user-management pages that derives from MenuBasePage rather than ComponentBase, so
 * derived pages get that class's behavior plus these injected services. These cover tenant ACL and
 * user API clients, auth state, modal states for creating, editing and importing users, and table
 * and list state. Blazor sets each [Inject] property before initialization, so derived pages can
 * read them in OnInitialized and later.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Bases;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.Modals;
using Pelvonor.Product.Guru.Chat.StateServices.Users;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.BaseStateServices
{
    public class UsersBaseStateServices : MenuBasePage
    {
        [Inject]
        protected ITenantAclApiServices TenantAclApiServices { get; set; }

        [Inject]
        public AuthStateServices AuthStateServices { get; set; }

        [Inject]
        public GenericStateService<User> CreateUserModalStateService { get; set; }

        [Inject]
        public EditUserModalStateService EditUserModalStateService { get; set; }

        [Inject]
        public ImportUserModalStateService ImportUserModalStateService { get; set; }

        [Inject]
        public UserManagementTableState UserManagementTableState { get; set; }

        [Inject]
        public UserListStateServices UserListState { get; set; }

        [Inject]
        public IUserApiServices UserApiServices { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
    }
}
