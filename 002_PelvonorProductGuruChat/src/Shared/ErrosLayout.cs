/*
 * Lays out error pages: the routed page sits in a MudContainer inside main and a layout-wrapper
 * div, followed by a footer fixed to the bottom of the viewport. The footer is static markup in a
 * second MudContainer, a logo image column beside a legal-notice text column, and depends on no
 * parameters or state. Only Body changes from page to page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared
{
    public class ErrosLayout : LayoutComponentBase
    {
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "main");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "layout-wrapper");
            __builder.OpenComponent<MudBlazor.MudContainer>(3);
            // Body is handed over as the container's ChildContent fragment, so the container
            // decides where it is placed.
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(5, Body);
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(6, "\r\n");
            __builder.OpenElement(7, "footer");
            __builder.AddAttribute(8, "class", "footer fixed-bottom");
            __builder.OpenComponent<MudBlazor.MudContainer>(9);
            __builder.AddAttribute(10, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // The grid gives the logo 1 of 12 columns on large screens and 3 on small ones,
                // with the text taking the remaining 11 or 9.
                __builder2.AddMarkupContent(11, "<div class=\"row\"><div class=\"col-lg-1 col-3 d-flex align-content-center flex-wrap\"><img class=\"img-fluid\" src=\"northwind-footer-logo.png\" height=\"65\" alt></div>\r\n            <div class=\"col-lg-11 col-9 d-flex align-content-center flex-wrap\"><p class=\"footer-text text-light m-0\">\r\n                    � 2021 Northwind Advisory Limited All Rights Reserved. <br>\r\n                    La alusion a Northwind refiere a la organizacion global y podria referir a una o mas de las firmas miembro de Northwind Advisory Global Limited (NAG),\r\n                    cada una de las cuales es una entidad legal independiente. Northwind Advisory Global Limited (NAG), es una entidad de nacionalidad britanica,\r\n                    la cual no presta servicios profesionales a los clientes.\r\n                </p></div></div>");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
