/*
 * Plain holder for a wizard step's title, body fragment and position index.
 */
using Microsoft.AspNetCore.Components;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class WizardStep : ComponentBase
    {
        public string Title { get; set; }
        public RenderFragment Content { get; set; }
        public int Index { get; set; }
    }
}
