/*
 * Page body for user management: a MudPaper with the background-gadient class and no elevation,
 * stacking the top bar above the users table. Neither child receives parameters, so each loads and
 * renders its own content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Components;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement
{
   public class UserManagement : ComponentBase
   {
      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         builder.OpenComponent<MudBlazor.MudPaper>(0);
         builder.AddComponentParameter(1, "Class", "background-gadient");
         builder.AddComponentParameter(2, "Elevation", 0);
         // Sequence numbers 4 to 6 must stay fixed and unique so the renderer can diff the two
         // children between renders.
         builder.AddAttribute(3, "ChildContent", (RenderFragment)(paperBuilder =>
         {
            paperBuilder.OpenComponent<UserManagementTopBar>(4);
            paperBuilder.CloseComponent();
            paperBuilder.AddMarkupContent(5, "\r\n    ");
            paperBuilder.OpenComponent<UsersTable>(6);
            paperBuilder.CloseComponent();
         }));
         builder.CloseComponent();
      }

      [Inject]
      private ClaimsChecker ClaimsChecker { get; set; }
   }
}
