/*
 * Renders a fixed 401 page inside the error layout, the page that Conversation navigates to when
 * it refuses a bot.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Shared;

namespace Pelvonor.Product.Guru.Chat.Pages.Errors;

[Layout(typeof(ErrosLayout))]
[Route("/Errors/Unauthorized")]
public class AccessUnauthorized : ComponentBase
{
    [Inject]
    private ClaimsChecker ClaimsChecker { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole page is one static markup frame at sequence 0, so the renderer has nothing to
        // diff. Its inline style paints the body gradient for as long as this page is shown.
        builder.AddMarkupContent(0, "<body><style>\r\n        body {\r\n            background: linear-gradient(155deg, rgba(15,14,19,1) 44%, rgba(157,17,114,1) 130%);\r\n        }\r\n    </style>\r\n\r\n<div class=\"main-content\"><div class=\"row\"><div class=\"col-xl-12 col-3 my-4\"><img class=\"img-fluid\" src=\"Northwind-Logo.png\" width=\"65\" title=\"Northwind logo\" alt></div></div>\r\n    <div class=\"row\"><div class=\"col-xl-12 col-12 \"><div class=\"d-flex justify-content-center\"><div class=\"title fs-lg-1 fs-xs-1 m-0 mt-lg-5\"><strong>401</strong></div></div></div></div>\r\n    <div class=\"row\"><div class=\"col-12\"><div class=\"d-flex justify-content-center\"><p class=\"text-center text-light\">Oh! You are not authorized to access this page.</p></div></div></div></div></body>");
    }
}
