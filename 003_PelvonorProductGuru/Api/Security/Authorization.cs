using Microsoft.AspNetCore.Authorization;

namespace Pelvonor.Product.Guru.Api.Security
{
    /// <summary>An action that an anonymous conversation token (claim "Anonymous" = "true") may call; every other action refuses it.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AllowAnonymousTokenAttribute : Attribute
    {
    }

    /// <summary>The "SuperAdmin" role passes every requirement, as the Chat's ClaimsChecker lets it see everything.</summary>
    public class SuperAdminAuthorizationHandler : IAuthorizationHandler
    {
        public Task HandleAsync(AuthorizationHandlerContext context)
        {
            if (context.User.IsInRole(CallerClaims.SuperAdmin))
            {
                foreach (var requirement in context.PendingRequirements.ToList())
                    context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
