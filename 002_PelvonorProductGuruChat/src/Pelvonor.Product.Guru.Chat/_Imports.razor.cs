using Microsoft.AspNetCore.Components;
using MudBlazor;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Component;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.Main;
using Pelvonor.Product.Guru.Chat.StateServices.Prompting;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat
{
    public class _Imports : ComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; } = null!;
    }
}
