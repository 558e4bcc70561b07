/*
 * Blazor component base class that holds no logic of its own and gathers the services its derived
 * document components use; the framework fills each [Inject] property by dependency injection when
 * it creates the component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.SignalR;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.Documents.BaseStateServices
{
    /// <summary>
    /// Blazor sets the injected properties after construction, so they are still null inside a
    /// constructor and can first be used from lifecycle methods such as OnInitialized.
    /// </summary>
    public class BuiltDocumentsBaseStateServices : ComponentBase
    {
        /// <summary>
        /// Typed to BuiltDocument; whether pages share one instance depends on its registered
        /// lifetime.
        /// </summary>
        [Inject] public GenericStateService<BuiltDocument> CreateBuildDocumentStateService { get; set; }
        [Inject] public AuthStateServices AuthStateServices { get; set; }
        [Inject] public HubConnectionContainer HubConnectionContainer { get; set; }
        [Inject] public ContactGroupsStateServices ContactGroupsStateServices { get; set; }
        [Inject] public IBuiltDocumentApiServices BuiltDocumentApiServices { get; set; }
        [Inject] public IBotAclApiServices BotACLApiServices { get; set; }
        [Inject] ClaimsChecker ClaimsChecker { get; set; }

    }
}
