using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Pelvonor.Product.Guru.Tests.Api
{
    /// <summary>
    /// All tests of the class share one host and its data folders, so no test may count on data
    /// being absent or on another test's order.
    /// </summary>
    public class ApiHostTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;

        public ApiHostTests(ApiFactory api)
        {
            _api = api;
        }

        [Fact]
        public async Task The_seeded_admin_signs_in_and_gets_itself()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);

            var user = (await admin.GetFromJsonAsync<JsonElement>("/api/user/get")).GetProperty("Data");

            Assert.Equal(ApiFactory.Admin, user.GetProperty("Email").GetString());
            Assert.True(user.GetProperty("IsSuperAdmin").GetBoolean());
        }

        [Fact]
        public async Task A_pid_the_platform_does_not_know_is_refused()
        {
            var response = await _api.RequestToken(Guid.NewGuid().ToString());

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task The_token_of_a_closed_session_is_refused()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);

            (await admin.GetAsync("/api/auth/logout")).EnsureSuccessStatusCode();

            // The token's signature is unchanged after logout, so this 401 shows the session is
            // checked on every request.
            Assert.Equal(HttpStatusCode.Unauthorized, (await admin.GetAsync("/api/user/get")).StatusCode);
        }

        [Fact]
        public async Task A_caller_without_the_claim_is_refused()
        {
            var admin = await _api.SignedIn(ApiFactory.Admin);
            var me = (await admin.GetFromJsonAsync<JsonElement>("/api/user/get")).GetProperty("Data");
            (await admin.PostAsJsonAsync("/api/user/create", new
            {
                Email = "chatter@pelvonor.example",
                Name = "Chatter",
                Claims = new[] { "Chat with Bots" },
                CurrentTenantId = me.GetProperty("CurrentTenantId").GetGuid(),
                CurrentTenantName = me.GetProperty("CurrentTenantName").GetString(),
                CurrentCountry = me.GetProperty("CurrentCountry").GetString(),
                CurrentAccountCode = me.GetProperty("CurrentAccountCode").GetString()
            })).EnsureSuccessStatusCode();
            var chatter = await _api.SignedIn("chatter@pelvonor.example");

            Assert.Equal(HttpStatusCode.OK, (await chatter.GetAsync("/api/user/get")).StatusCode);
            // The user holds only "Chat with Bots". Reading themselves succeeds, but listing users
            // needs a claim they lack.
            Assert.Equal(HttpStatusCode.Forbidden, (await chatter.GetAsync("/api/user/getPaginated?Page=0&PageSize=10")).StatusCode);
        }
    }
}
