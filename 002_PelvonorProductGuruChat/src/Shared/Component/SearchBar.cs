/*
 * Renders a text input next to a search-icon button and passes the input's current text to the
 * OnSearch callback on every change. Searching happens as the user types, so the caller gets every
 * intermediate value rather than only a final submitted one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class SearchBar : ComponentBase
    {
        [Parameter]
        public string InputId { get; set; }
        [Parameter]
        public Action<string> OnSearch { get; set; }
        [Parameter]
        public string PlaceHolder { get; set; }
        [Inject] ClaimsChecker ClaimsChecker { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "px-4");
            builder.OpenElement(2, "form");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "input-group mb-3");

            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "text");
            builder.AddAttribute(7, "class", "form-control bg-light border-0 pe-0");
            // InputId lets a page find this input by id, and when it is null Blazor leaves the
            // attribute off.
            builder.AddAttribute(8, "id", InputId);
            // oninput fires on each change, so typing "abc" calls OnSearch with "a", then "ab",
            // then "abc".
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
            builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(11, "placeholder", PlaceHolder);
            builder.AddAttribute(12, "aria-label", "Example text with button addon");
            builder.AddAttribute(13, "aria-describedby", "searchbtn-addon");
            builder.AddAttribute(14, "autocomplete", "off");
            builder.CloseElement();

            builder.AddMarkupContent(15, "\r\n            ");
            builder.AddMarkupContent(16, "<button class=\"btn btn-light\" type=\"button\" id=\"searchbtn-addon\"><i class=\"bx bx-search align-middle\"></i></button>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
		/// <summary>
		/// OnSearch is called directly with no null check, so a parent must supply it before the
		/// user types. ChangeEventArgs.Value is converted to a string for the callback.
		/// </summary>
		private void HandleInput(ChangeEventArgs e)
		{
            OnSearch(e.Value.ToString());
        }
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
        }
	}
}
