/*
 * Code-behind for a selectable list item: the parent supplies text, flags, child content and a
 * select callback, which is awaited through the component's dispatcher, and the active flag
 * chooses the item's CSS class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Web;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public partial class Item
    {

        [Parameter] public string Text { get; set; }
        [Parameter] public bool HideAvatar { get; set; }
        [Parameter] public bool Active { get; set; }
        [Parameter] public Func<Task> OnSelect { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        private async Task HandleSelectAction()
        {
            await InvokeAsync(OnSelect);
        }
        /// <summary>
        /// Returns an empty string when inactive, so no extra class is added.
        /// </summary>
        private string HandleActiveClass()
        {
            if (!Active)
            {
                return "";
            }
            else
            {
                return "item-active";
            }
        }
    }
}
