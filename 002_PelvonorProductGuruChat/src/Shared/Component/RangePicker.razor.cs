/*
 * Gives the RangePicker component a ClaimsChecker that Blazor fills in through injection.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public partial class RangePicker
    {
        [Inject]
        ClaimsChecker ClaimsChecker { get; set; }
    }
}
