using System.Net;
using System.Text.RegularExpressions;

namespace Pelvonor.Product.Guru.Infrastructure
{
    public static class HtmlStringManager
    {
        private static readonly Regex SummaryQuestion = new(@"<SummaryQuestion>(.*?)</SummaryQuestion>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex SummaryAnswer = new(@"<SummaryAnswer>(.*?)</SummaryAnswer>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>Splits a model answer into the answer without its summary tags, the question summary and the answer summary.</summary>
        public static (string Message, string SummaryQuestion, string SummaryAnswer) GetSummaryData(string message)
        {
            message ??= string.Empty;
            var question = SummaryQuestion.Match(message);
            var answer = SummaryAnswer.Match(message);
            return (CleanSummary(message), question.Success ? question.Groups[1].Value.Trim() : string.Empty, answer.Success ? answer.Groups[1].Value.Trim() : string.Empty);
        }

        /// <summary>Removes the summary tags (and what they hold) that the model appends to its answer.</summary>
        public static string CleanSummary(string message)
        {
            if (string.IsNullOrEmpty(message)) return string.Empty;
            return SummaryAnswer.Replace(SummaryQuestion.Replace(message, string.Empty), string.Empty).Trim();
        }

        /// <summary>Plain text of an HTML fragment: line-break tags become new lines, other tags are dropped, entities decoded.</summary>
        public static string ExtractTextFromHtml(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            var text = Regex.Replace(html, @"<\s*/?\s*(br|p|div)\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }

        /// <summary>Replaces every one of the given words in the text with the replacement.</summary>
        public static string ReplaceWords(this string text, IEnumerable<string> words, string replacement)
        {
            if (string.IsNullOrEmpty(text)) return text;
            foreach (var word in words) text = text.Replace(word, replacement, StringComparison.OrdinalIgnoreCase);
            return text;
        }
    }
}
