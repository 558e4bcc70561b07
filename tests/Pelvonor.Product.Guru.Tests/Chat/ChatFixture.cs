extern alias Chat;
using Bunit;
using Chat::Pelvonor.Product.Guru.Chat.ApiServices;
using Chat::Pelvonor.Product.Guru.Chat.Auth;
using Chat::Pelvonor.Product.Guru.Chat.Global;
using Chat::Pelvonor.Product.Guru.Chat.StateServices.Base;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Tests.Api;

namespace Pelvonor.Product.Guru.Tests.Chat
{
    /// <summary>A bUnit context whose Chat services talk to the API host over its test server, as the Chat's Program.cs joins them.</summary>
    public static class ChatFixture
    {
        public static BunitContext CreateContext(ApiFactory api)
        {
            Configurations.JwtToken = null;
            Configurations.Pid = null;
            var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["ApiUrl"] = "http://localhost" }).Build());
            context.Services.AddSingleton(api.CreateClient());
            context.Services.AddScoped<IApiAuthServices, ApiAuthServices>();
            context.Services.AddScoped<IApiPetitionHandler, ApiPetitionHandler>();
            context.Services.AddScoped<IUserApiServices, UserApiServices>();
            context.Services.AddScoped<AuthStateServices>();
            context.Services.AddScoped<Authenticate>();
            context.Services.AddScoped<ClaimsChecker>();
            context.Services.AddScoped<GenericStateService<List<TenantACL>>>();
            return context;
        }
    }
}
