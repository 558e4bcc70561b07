/*
 * Gathers, as a Blazor component, the saved-message state services, bookmark API and claims
 * checker; the framework assigns every injected property before the component initializes, and the
 * component itself draws nothing.
 */
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.StateServices.ContactBots;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelvonor.Product.Guru.Chat.Pages.SavedMessages.BaseStateServices;

public class SavedMessagesBaseStatesServices : ComponentBase
{
    /// <summary>
    /// The default! initializers only silence nullable warnings; injection replaces them later, so
    /// reading these in a constructor still gets null.
    /// </summary>
    [Inject] public SavedMessagesListStateServices SavedMessagesListState { get; set; } = default!;
    [Inject] public ContactBotStateServices SelectedContactState { get; set; } = default!;
    [Inject] public GenericStateService<ChatMsgBookmark> SelectedSavedMessageState { get; set; } = default!;
    [Inject] public AuthStateServices AuthStateServices { get; set; } = default!;
    [Inject] public IChatMsgBookmarkApiServices ChatMsgBookmarkApi { get; set; } = default!;
    [Inject] public KnowledgeBaseStateService KnowledgeBaseStateService { get; set; } = default!;
    /// <summary>
    /// Being private, this property cannot be reached from derived classes.
    /// </summary>
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = default!;

    
    /// <summary>
    /// Left empty, so the component adds no markup to the render tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }

}
