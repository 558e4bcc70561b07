/*
 * Blazor component that renders the static top bar of the user management page: a Users title with
 * a User Management badge inside a Bootstrap row. The whole bar is a single markup block, so it
 * renders the same output every time, and initialization and disposal do no work.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Pelvonor.Product.Guru.Chat.Auth;

namespace Pelvonor.Product.Guru.Chat.Pages.Users.Components.UserManagement.Components
{
   public class UserManagementTopBar : ComponentBase, IDisposable
   {
      protected override void BuildRenderTree(RenderTreeBuilder builder)
      {
         // The markup is inserted as raw HTML, so the empty right-hand column can only gain
         // content by editing this string or by replacing it with rendered components.
         builder.AddMarkupContent(0, "<div class=\"p-3 p-lg-4 user-chat-topbar\" style=\"padding: 15px 24px; position:relative ; z-index:1;\"><div class=\"row align-items-center\"><div class=\"col-sm-10 col-8\"><div class=\"d-flex align-items-center\"><div class=\"flex-grow-1 overflow-hidden\"><div class=\"d-flex align-items-center\"><div class=\"flex-grow-1 overflow-hidden\"><h6 class=\"text-truncate mb-0 font-size-18\"><a class=\"user-profile-show text-reset\">Users</a></h6>\r\n                            <span class=\"badge badge-success\" style=\"color: #fff;background-color: #343a40;\">User Management</span></div></div></div></div></div>\r\n        <div class=\"col-sm-2 col-4\"></div></div></div>");
      }

      protected override Task OnInitializedAsync()
      {
         return Task.CompletedTask;
      }

      public void Dispose()
      {
      }

      [Inject]
      private ClaimsChecker ClaimsChecker { get; set; }
   }
}
