/*
 * Shows an external vision integration in a full-width iframe. Its address comes from the
 * GuruVisionUrl setting, with the instantId placeholder replaced by a one-time code fetched from
 * the auth API during initialization.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared.Authenticated;
using Microsoft.Extensions.Configuration;

namespace Pelvonor.Product.Guru.Chat.Pages.Integrations;

[Layout(typeof(LeftMenuLayout))]
[Route("/Integrations/Vision")]
public class Vision : ComponentBase
{
    [Inject]
    private IApiAuthServices ApiAuthServices { get; set; }

    [Inject]
    private IConfiguration Configuration { get; set; }

    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; }

    /// <summary>
    /// Stays null while GetOTP is awaited. The first render therefore emits the iframe with no src,
    /// and Blazor re-renders once the task completes.
    /// </summary>
    private string _url;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "iframe");
        builder.AddAttribute(1, "src", _url);
        builder.AddAttribute(2, "width", "100%");
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        string otp = await ApiAuthServices.GetOTP();
        // Replace swaps every occurrence of the literal text instantId; for example, a setting
        // ending in ?id=instantId ends in ?id= followed by the code.
        _url = Configuration["GuruVisionUrl"].Replace("instantId",otp);
    }
}
