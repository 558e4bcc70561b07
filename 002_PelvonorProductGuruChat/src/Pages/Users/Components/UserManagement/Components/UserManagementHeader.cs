/*
 * Blazor component whose render tree emits one fixed h3 heading and nothing else; it takes no
 * parameters and keeps no state or event handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Components
{
   public class UserManagementHeader : ComponentBase
   {
      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         builder.AddMarkupContent(0, "<h3>UserManagementHeader</h3>");
      }

      [Inject]
      private ClaimsChecker ClaimsChecker { get; set; }
   }
}
