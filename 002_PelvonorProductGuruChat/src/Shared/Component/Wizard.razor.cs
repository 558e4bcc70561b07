/*
 * Gives the Wizard component a ClaimsChecker that Blazor fills in through injection.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public partial class Wizard
    {
        [Inject]
        ClaimsChecker ClaimsChecker { get; set; }
    }
}
