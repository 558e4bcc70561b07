// Stand-in for the e-mail services the API sends through (SendGrid's mail/send and the HTTP e-mail service),
// which cannot be had here: each message posted is recorded as a JSON file, and GET / lists them for a person to read.

namespace EmailService.StandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var folder = Path.GetFullPath(app.Configuration["Email:Folder"] ?? Path.Combine("App_Data", "emails"));
            Directory.CreateDirectory(folder);

            async Task<IResult> Record(HttpRequest request, string kind)
            {
                using var reader = new StreamReader(request.Body);
                var body = await reader.ReadToEndAsync();
                var file = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{kind}-{Guid.NewGuid():N}.json");
                await File.WriteAllTextAsync(file, body);
                return Results.Accepted();
            }

            app.MapPost("/v3/mail/send", (HttpRequest request) => Record(request, "sendgrid"));
            app.MapPost("/api/Email/Send", (HttpRequest request) => Record(request, "email"));
            app.MapGet("/", () => Results.Text(string.Join("\n\n", Directory.GetFiles(folder).OrderByDescending(f => f)
                .Select(f => Path.GetFileName(f) + "\n" + File.ReadAllText(f))), "text/plain"));

            app.Run();
        }
    }
}
