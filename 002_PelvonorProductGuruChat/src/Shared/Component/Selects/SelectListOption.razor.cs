/*
 * Gives the SelectListOption component a ClaimsChecker that Blazor fills in through dependency
 * injection.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component.Selects
{
    public partial class SelectListOption
    {
        [Inject]
        ClaimsChecker ClaimsChecker { get; set; }
    }
}
