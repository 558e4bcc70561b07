/*
 * Serves the document-building page: on start it checks the "Build Documents" claim and redirects
 * to the access-denied page if the check fails. It then subscribes to the shared build-document
 * state service, and when that state changes to null it opens the build modal with a new
 * BuiltDocument. The modal reference used by OpenBuildDocumentModal is captured while
 * BuildRenderTree renders it, so the modal can only open after a render. Dispose removes the same
 * handler instance that was added.
 */
using System.Diagnostics.CodeAnalysis;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Chat.Pages.Documents.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.Documents.Modals;
using Pelvonor.Product.Guru.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Shared.Authenticated;

namespace Pelvonor.Product.Guru.Chat.Pages.Documents;

[Route("/Documents/Builder")]
[Layout(typeof(LeftMenuLayout))]
public class Builder : BuiltDocumentsBaseStateServices, IDisposable
{
    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    [AllowNull] private BuildDocumentModal BuildDocumentModal { get; set; } = default!;

    Action? _onCreateDocument;

    protected override Task OnInitializedAsync()
    {
        if (!ClaimsChecker.IsAllowed("Build Documents"))
            Navigation.NavigateTo(Configurations.AccessDeniedPage);

        // The lambda is kept in a field so Dispose can unsubscribe this exact delegate; an inline
        // lambda there would be a different instance and stay attached.
        _onCreateDocument = async () => { if (CreateBuildDocumentStateService.StateValue == null) await OpenBuildDocumentModal(); };
        CreateBuildDocumentStateService.OnStateChanged += _onCreateDocument;

        return Task.CompletedTask;
    }

    protected override void OnAfterRender(bool firstRender)
    {
    }

    async Task OpenBuildDocumentModal()
    {
        // New documents get the signed-in user's email as Author and a UTC timestamp;
        // BuildDocumentModal is the instance captured at render time.
        BuildDocumentModal.Document = new BuiltDocument
        {
            Author = AuthStateServices.GetAuthenticatedUser().Email,
            Date = DateTime.UtcNow
        };
        await BuildDocumentModal.Instance.Open();
    }

    public void Dispose()
    {
        CreateBuildDocumentStateService.OnStateChanged -= _onCreateDocument;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudPaper>(0);
        __builder.AddComponentParameter(1, "Class", "background-gadient");
        __builder.AddComponentParameter(2, "Elevation", 0);
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<Components.BuiltDocumentsTopBar>(4);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(5, "\r\n    ");

            __builder2.OpenComponent<Components.BuiltDocuments>(6);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(7, "\r\n    ");

            __builder2.OpenComponent<Modals.BuildDocumentModal>(8);
            // Overwrites the BuildDocumentModal property with the rendered instance on each
            // render.
            __builder2.AddComponentReferenceCapture(9, (__value) => { BuildDocumentModal = (Modals.BuildDocumentModal)__value; });
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }
}
