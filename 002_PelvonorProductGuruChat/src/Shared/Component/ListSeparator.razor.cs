/*
 * Code-behind for a titled list separator that can show a button wired to a parent-supplied
 * action, and that builds its container and label CSS classes from parent values or built-in
 * defaults.
 */
using Microsoft.AspNetCore.Components;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public partial class ListSeparator
    {
        [Parameter] public string Title { get; set; }
        [Parameter] public bool ShowButton { get; set; }
        [Parameter] public Action HandleButton { get; set; }
        [Parameter] public string UserCSS { get; set; }
        [Parameter] public string LabelCSS { get; set; }
        string FixedCss = "px-4 mt-5 mb-2";
        string FixedLabelCss = "font-size-10 text-white text-uppercase mb-0 default-Font";
        private void ExecuteAction()
        {
            HandleButton();
        }

        /// <summary>
        /// A non-null UserCSS replaces the default container classes entirely rather than adding to
        /// them.
        /// </summary>
        private string HandleClasses()
        {
            if (UserCSS is null)
            {
                return FixedCss;
            }
            else
            {
                return UserCSS;
            }
        }
        /// <summary>
        /// Label classes are appended instead: LabelCSS "bold" yields the fixed label classes, then
        /// a space, then "bold".
        /// </summary>
        private string HandleLabelClasses()
        {
            if (LabelCSS is null)
            {
                return FixedLabelCss;
            }
            else
            {
                return FixedLabelCss + " " + LabelCSS;
            }
        }
    }
}
