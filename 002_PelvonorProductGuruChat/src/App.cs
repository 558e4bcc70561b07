/*
 * Builds the root component by hand: a Router whose matched routes render through SecureRouteView
 * with MainLayout as the default layout, and whose unmatched routes get a "Not found" page title
 * plus static 404 markup inside ErrosLayout. A Spinner is rendered after the router and reads the
 * injected spinner state on every render. On initialization the component subscribes
 * StateHasChanged to that state's change event and sets the state to true, so the spinner is shown
 * from the first render until other code sets the value to false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Security;
using Pelvonor.Product.Guru.Chat.Shared;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using RouteData = Microsoft.AspNetCore.Components.RouteData;

namespace Pelvonor.Product.Guru.Chat;

public class App : ComponentBase
{
    /// <summary>
    /// Raw string literal inserted as raw markup under ErrosLayout; it carries its own inline
    /// background style, and the link's href steps back one entry in browser history.
    /// </summary>
    private const string NotFoundMarkup = """
        <body><style>
                body {
                    background: linear-gradient(155deg, rgba(15,14,19,1) 44%, rgba(157,17,114,1) 130%);
                }
            </style>
        <div class="main-content"><div class="row"><div class="col-xl-12 col-3 my-4"><img class="img-fluid" src="Company-Logo.png" width="65" title="Company logo" alt></div></div>
            <div class="row"><div class="col-xl-12 col-12 "><div class="d-flex justify-content-center"><div class="title fs-lg-1 fs-xs-1 m-0 mt-lg-5"><strong>404</strong></div></div></div></div>
            <div class="row"><div class="col-12"><div class="d-flex justify-content-center"><p class="text-center text-light">Oh! Page Not Found.</p></div></div></div>
            <div class="row"><div class="col-12"><div class="d-flex justify-content-center"><a class="btn btn-lg rounded-pill bg-light text-dark" asp-page="/security/authorize" href="javascript:window.history.back();">Back to homepage</a></div></div></div></div></body>
        """;

    [Inject] private SpinnerStateServices<bool> SpinnerStateServices { get; set; } = null!;

    [Inject] private ClaimsChecker ClaimsChecker { get; set; } = null!;

    protected override Task OnInitializedAsync()
    {
        // Any code that sets StateValue raises this event, which re-renders App so the Spinner at
        // the end of BuildRenderTree gets the new value.
        SpinnerStateServices.OnStateChanged += StateHasChanged;
        SpinnerStateServices.StateValue = true;
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 15 are fixed literals, one per call site, so the renderer can diff
        // output correctly between renders.
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(App).Assembly);
        // For each matched route this returns a fragment rendering SecureRouteView; the parameter
        // names are passed as strings and must match that component's parameter names.
        builder.AddComponentParameter(2, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<SecureRouteView>(3);
            found.AddComponentParameter(4, "RouteData", routeData);
            found.AddComponentParameter(5, "DefaultLayout", typeof(MainLayout));
            found.CloseComponent();
        }));
        builder.AddComponentParameter(6, nameof(Router.NotFound), (RenderFragment)(notFound =>
        {
            notFound.OpenComponent<PageTitle>(7);
            notFound.AddComponentParameter(8, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(9, "Not found")));
            notFound.CloseComponent();

            notFound.OpenComponent<LayoutView>(10);
            notFound.AddComponentParameter(11, nameof(LayoutView.Layout), typeof(ErrosLayout));
            notFound.AddComponentParameter(12, nameof(LayoutView.ChildContent), (RenderFragment)(content => content.AddMarkupContent(13, NotFoundMarkup)));
            notFound.CloseComponent();
        }));
        builder.CloseComponent();

        // Rendered as a sibling after the Router, so it appears whatever route is active.
        builder.OpenComponent<Spinner>(14);
        builder.AddComponentParameter(15, "IsLoading", SpinnerStateServices.StateValue);
        builder.CloseComponent();
    }
}
