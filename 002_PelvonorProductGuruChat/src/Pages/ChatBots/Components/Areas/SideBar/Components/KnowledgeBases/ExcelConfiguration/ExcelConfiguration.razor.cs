/*
 * Blazor code-behind whose shown part only receives a ClaimsChecker through dependency injection
 * and adds no other state or logic.
 */
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.SideBar.Components.KnowledgeBases.ExcelConfiguration
{
    public partial class ExcelConfiguration : ComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
    }
}
