/*
 * Hosts the users list together with add, edit and import modals, and keeps a reference to each
 * modal. Each modal opens when its own state service raises OnStateChanged. Handlers are stored in
 * fields, added in OnInitialized and removed in Dispose. OnAfterRender sets the page title and the
 * active menu entry after every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Users.Modals;
using Pelvonor.Product.Guru.Chat.Pages.Users.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Modals;
using Pelvonor.Product.Guru.Chat.Pages.Users.Ilustrations;
using Pelvonor.Product.Guru.Chat.Shared.Authenticated;

namespace Pelvonor.Product.Guru.Chat.Pages.Users;

[Layout(typeof(LeftMenuLayout))]
[Route("/Users")]
public class Users : UsersBaseStateServices, IDisposable
{
    /// <summary>
    /// These references are filled by the reference captures during the first render, and the open
    /// methods need them to be set by then.
    /// </summary>
    private ModalAddUser AddUserModal { get; set; }
    private ModalEditUser EditUserModal { get; set; }
    private ModalImportUsers ImportUserModal { get; set; }

    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; }

    /// <summary>
    /// Kept in fields so Dispose can unsubscribe the exact delegates that were added.
    /// </summary>
    private Action _openNewUserModalHandler;
    private Action _openEditUserModalHandler;
    private Action _openImportUserModalHandler;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0–9 are fixed constants, which lets the renderer match frames between
        // renders.
        builder.OpenComponent<UsersHome>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n\r\n");
        builder.OpenComponent<ModalAddUser>(2);
        builder.AddComponentReferenceCapture(3, value => { AddUserModal = (ModalAddUser)value; });
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");
        builder.OpenComponent<ModalEditUser>(5);
        builder.AddComponentReferenceCapture(6, value => { EditUserModal = (ModalEditUser)value; });
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n");
        builder.OpenComponent<ModalImportUsers>(8);
        builder.AddComponentReferenceCapture(9, value => { ImportUserModal = (ModalImportUsers)value; });
        builder.CloseComponent();
    }

    #region Life Cycle

    protected override void OnInitialized()
    {
        // These Action lambdas start the async open without being awaited, so raising the event
        // does not wait for the modal.
        _openNewUserModalHandler = async () => { await OpenNewUserModal(); };
        _openEditUserModalHandler = async () => { await OpenEditUserModal(); };
        _openImportUserModalHandler = async () => { await OpenImportUserModal(); };
        CreateUserModalStateService.OnStateChanged += _openNewUserModalHandler;
        EditUserModalStateService.OnStateChanged += _openEditUserModalHandler;
        ImportUserModalStateService.OnStateChanged += _openImportUserModalHandler;
    }
    protected override void OnAfterRender(bool firstRender)
    {
        Title = "Users";
        MenuElement = "Users";
    }
    #endregion
    private async Task OpenNewUserModal()
    {
        // A fresh object for each open keeps values from an earlier add out of the form.
        AddUserModal.NewUser = new();
        await AddUserModal.Instance.Open();
    }
    private async Task OpenEditUserModal()
    {
        // The user to edit is whatever value the state service holds when it raises the event.
        var user = EditUserModalStateService.StateValue;
        EditUserModal.EditUser = user;
        var tenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId;

        // The user's claims are fetched by email before the modal opens, so it shows them
        // immediately.
        var userClaims = await TenantAclApiServices.GetUserClaims(user.Email);
        EditUserModal.selectedClaims = userClaims;

        await EditUserModal.Open();
    }
    private async Task OpenImportUserModal()
    {
        await ImportUserModal.Instance.Open();
    }
    public void Dispose()
    {
        CreateUserModalStateService.OnStateChanged -= _openNewUserModalHandler;
        EditUserModalStateService.OnStateChanged -= _openEditUserModalHandler;
        ImportUserModalStateService.OnStateChanged -= _openImportUserModalHandler;
    }
}
