/*
 * Gives the ItemOptionButton component a ClaimsChecker that Blazor fills in through dependency
 * injection.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component.ItemOption
{
    public partial class ItemOptionButton
    {
        [Inject]
        ClaimsChecker ClaimsChecker { get; set; }
    }
}
