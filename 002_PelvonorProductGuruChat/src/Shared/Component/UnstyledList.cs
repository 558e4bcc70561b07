/*
 * Renders Data as an unordered list and turns each element into an Item component. Each Item's
 * Text comes from the Display function, which defaults to ToString.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Shared.Component
{
    public class UnstyledList<T>:ComponentBase
    {   
        /// <summary>
        /// Data a mostrar en la lista
        /// </summary>
        [Parameter]
        public List<T> Data { get; set; }
        [Inject] ClaimsChecker ClaimsChecker { get; set; }
        /// <summary>
        /// Funcion que determina el texto a mostrar en cada elemento de la lista
        /// </summary>
        [Parameter]
        public Func<T, string> Display { get; set; } = item => item.ToString();       
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "list-unstyled chat-list chat-user-list");
            builder.AddAttribute(2, "id", "usersList");
            // Data must be set before rendering, because a null list throws here, while an empty
            // list yields an empty ul. With the default Display, a null element also throws.
            foreach (var element in Data)
            {
                // Every Item shares sequence number 3 and has no key, so re-renders match items by
                // their position.
                builder.OpenComponent<Item>(3);
                builder.AddComponentParameter(4, "Text", Display(element));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
