/*
 * Renders a select element that a select2Component script object enhances, and passes the user's
 * selection back to the parent through ValueChanged. A DotNetObjectReference is created at
 * initialization and handed to the script after render so the script can call Change. The
 * reference is released on Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class Select2 : ComponentBase, IDisposable
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        
        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }
        [Parameter]
        public string DropDownParentId { get; set; }
        [Parameter]
        public bool Multiple { get; set; }
        [Parameter]
        public string PlaceHolder { get; set; }
        private string Value { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        [Inject] ClaimsChecker ClaimsChecker { get; set; }
        private DotNetObjectReference<Select2> ComponentRef;
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "class", "form-control select2");
            // Blazor writes a bool attribute only when it is true, so multiple is left out when
            // Multiple is false.
            builder.AddAttribute(3, "multiple", Multiple);
            builder.AddAttribute(4, "placeholder", PlaceHolder);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
        /// <summary>
        /// firstRender is not checked, so init and the change hookup are invoked after every
        /// render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            
            await JSRuntime.InvokeVoidAsync("select2Component.init", Id, new { DropDownParentId, PlaceHolder });
            // The last argument must equal the JSInvokable name on Change.
            await JSRuntime.InvokeVoidAsync("select2Component.onChange", Id, ComponentRef,"Change_Select");
        }
        protected override void OnInitialized()
        {
            // OnInitialized runs before the first render, so ComponentRef is already set when
            // OnAfterRenderAsync first passes it.
            ComponentRef = DotNetObjectReference.Create(this);
        }
        private async Task OnValueChanged(string value)
        {
            await ValueChanged.InvokeAsync(value);
        }
        [JSInvokable("Change_Select")]
        public void Change(string value)
        {
            // The literal string "null" from the script stands for no selection and is turned into
            // a real null before it reaches ValueChanged.
            if (value == "null")
            {
                Value = null;
                ValueChanged.InvokeAsync(Value);
            }
            else
            {
                Value = value;
                ValueChanged.InvokeAsync(Value);
            }
        }
        public void Dispose()
        {
            ComponentRef?.Dispose();
        }
    }
}
