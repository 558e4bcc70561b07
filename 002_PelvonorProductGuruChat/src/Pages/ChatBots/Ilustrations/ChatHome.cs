/*
 * Renders a looping, autoplaying lottie-player animation of fixed 400px height as raw markup, with
 * no state, parameters or events involved.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Ilustrations
{
    public class ChatHome : ComponentBase
    {

        [Inject] private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<lottie-player src=\"assets/images/json/animation_lohmuc2f.json\" background=\"transparent\" speed=\"1\" style=\"height: 400px; margin-top: 8%;\" loop autoplay></lottie-player>");

        }
    }
}
