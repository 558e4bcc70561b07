/*
 * Hosts an empty compare-content div. After the first render it reads the messageId query
 * parameter, fetches that message's compare-file details through IPluginApiServices and passes
 * both file names and both contents to the JavaScript function Compare.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Web;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared;

namespace Pelvonor.Product.Guru.Chat.Pages.Plugins.CompareFiles
{
    [Route("/Compare")]
    [Layout(typeof(ClearLayout))]
    public class Compare : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div id=\"compare-content\"></div>");
        }

        #region DI
        
        [Inject]
        private IPluginApiServices _pluginApiServices { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
        #endregion
        protected async override Task OnInitializedAsync()
        {

        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Limited to the first render, so the fetch and the JavaScript call happen once, after
            // the page markup is in the DOM.
            if (firstRender)
            {
                var uri = new Uri(NavigationManager.Uri);
                var messageId = HttpUtility.ParseQueryString(uri.Query).Get("messageId");
                // Guid.Parse throws if messageId is absent or not in GUID form.
                var compareFile= await _pluginApiServices.GetCompareFileDetail(Guid.Parse(messageId));
                // When no details come back, the JavaScript call is skipped and the div stays
                // empty.
                if (compareFile != null)
                {
                    await JSRuntime.InvokeVoidAsync("Compare",compareFile.OldFileName, compareFile.NewFileName, compareFile.OldFileContent, compareFile.NewFileContent);
                }
            }
        }
    }
}
