using System.Text.RegularExpressions;
using AngleSharp;
using Ganss.Xss;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Chat.Utils
{
    public static class SanityCheck
    {
        /// <summary>
        /// This_product IA response transform to clean html code
        /// </summary>
        /// <param name="messageText"></param>
        /// <returns></returns>
        public static string TransformHtml(string? messageText)
        {
            var transform = HtmlStringManager.CleanSummary(messageText); 

            // Replace makes one pass over its input, so the loop repeats it. For example, four
            // "<br/>" become "<br><br>", which the next loop reduces to "<br>".
            while(transform.Contains("<br/><br/>")){
                transform = transform.Replace("<br/><br/>", "<br>");
            }

            while(transform.Contains("<br><br>")){
                transform = transform.Replace("<br><br>", "<br>");
            }

            // 1. Create a regex pattern to detect URLs.
            // Match any text containing a dot followed by a TLD, with optional scheme and subdomain, outside tags and existing links
            Regex linkRegex = new Regex(@"((http[s]?://)?(www\.)?[^\s<>""]+\.(com|net|org|info|edu|gov|mx|eu|co|br|io|biz)[^\s<>""]*)(?![^<]*>)(?![^<]*</a>)", RegexOptions.IgnoreCase);

            // 2. Replace URLs with hyperlinks.
            transform = linkRegex.Replace(transform, match =>
            {
                string url = match.Value.StartsWith("http") ? match.Value : "http://" + match.Value;
                return $"<a href=\"{url}\" target=\"_blank\">{match.Value}</a>";
            });
            
            transform = transform.Replace("<br/>", Environment.NewLine);
            // "```html" is removed before the bare "```", so the language tag goes with the fence.
            transform = transform.Replace("```html", "");
            transform = transform.Replace("/>```", "");
            transform = transform.Replace(">```", "");
            transform = transform.Replace("```", "");

            return transform;
        }

        /// <summary>
        /// This method cleans the HTML string inside table rows by removing any <br> tags.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string CleanTable(string message)
        {
            if (!message.ToLower().Contains("<table"))
                return message;

            // If the table has no closing tag, every tag is matched, so <br> is stripped from the
            // whole message.
            var regex = @"<(.*?)>"; 

            // This check is case-sensitive, unlike the "<table" check above it.
            if(message.Contains("</table>"))
                regex = @"<table.*?</table>"; 

            var cleanedString = Regex.Replace(message, regex, match =>
            {
                string content = match.Value;
                return Regex.Replace(content, @"<br\s*/?>", string.Empty); // Remove <br> tags within the matched content
            }, RegexOptions.Singleline);

            return cleanedString;
        }

        public static string Sanitizy(string response)
        {
            // The collection initializer adds these names to the sanitizer's existing allowed-tag
            // set rather than replacing it.
            HtmlSanitizer sanitizer = new HtmlSanitizer()
            {
                AllowedTags = { "class", "style" },
            };

            string content = sanitizer.Sanitize(response, string.Empty, null);
            return content;
        }
    }
}
