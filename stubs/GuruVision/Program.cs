// Stand-in for Guru Vision, an outside program that cannot be had here: its page shows the one-time id it was opened with.
using System.Net;

namespace GuruVision.StandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            app.MapGet("/vision", (string id) => Results.Content(
                $"<!DOCTYPE html><html><body><h1>Guru Vision</h1><p>One-time id: <b id=\"oti\">{WebUtility.HtmlEncode(id)}</b></p></body></html>", "text/html"));
            app.Run();
        }
    }
}
