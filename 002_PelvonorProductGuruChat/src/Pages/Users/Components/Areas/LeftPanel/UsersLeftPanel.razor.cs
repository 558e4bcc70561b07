/*
 * Code-behind for a left-panel component that exposes only an injected ClaimsChecker to its
 * markup.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.Areas.LeftPanel;

public partial class UsersLeftPanel : ComponentBase
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; }
}
