// Stand-in for the external login platform, which cannot be had here: its page asks for an e-mail and sends the
// browser back to the return URL with a new ?pid=; the API resolves that pid to the e-mail at /api/sessions/{pid}.
// It checks no password: who the person is, is only what they type.
using System.Collections.Concurrent;
using System.Net;

namespace LoginPlatform.StandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var sessions = new ConcurrentDictionary<Guid, string>();

            app.MapGet("/login", (string returnUrl) => Results.Content(
                "<!DOCTYPE html><html><body><h1>Sign in</h1><form method=\"post\" action=\"/login\">" +
                $"<input type=\"hidden\" name=\"returnUrl\" value=\"{WebUtility.HtmlEncode(returnUrl)}\" />" +
                "<label>E-mail <input type=\"email\" name=\"email\" required autofocus /></label> <button type=\"submit\">Sign in</button>" +
                "</form></body></html>", "text/html"));

            app.MapPost("/login", ([Microsoft.AspNetCore.Mvc.FromForm] string email, [Microsoft.AspNetCore.Mvc.FromForm] string returnUrl) =>
            {
                var pid = Guid.NewGuid();
                sessions[pid] = email.Trim();
                return Results.Redirect($"{returnUrl}{(returnUrl.Contains('?') ? '&' : '?')}pid={pid}");
            }).DisableAntiforgery();

            app.MapGet("/api/sessions/{pid:guid}", (Guid pid) =>
                sessions.TryGetValue(pid, out var email) ? Results.Json(new { Email = email }) : Results.NotFound());

            app.Run();
        }
    }
}
