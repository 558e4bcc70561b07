// Stand-in for the Azure OpenAI service (the language model behind the Azure.AI.OpenAI 1.0-beta client),
// which cannot be had here. It writes nothing of its own: a chat answer quotes the question and the parts
// of the knowledge passages it was given that share the most words with it; an embedding is the text's
// hashed word counts, so cosine similarity ranks passages sharing words with a query higher.

using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Azure.AI.OpenAI;

internal static class StandInModel
{
    public const int DefaultDimensions = 1536;
    private const int MaxPassages = 3;
    private const int MaxQuoteLength = 300;
    private const int WordsPerChunk = 4;

    // A passage as PromptServices.GetReferenceSystemPrompt writes it:
    // "FileName: {name}\n Page: {page}\n [ Paragraph: n]. \n Content:{text}", up to the next passage or the "------------" rule.
    private static readonly Regex Passage = new(
        @"FileName:[ \t]*(?<file>[^\n]*)\n\s*Page:[ \t]*(?<page>[^\n]*)\n(?:[^\n]*\n)??\s*Content:(?<text>.*?)(?=\n\s*FileName:|\n\s*-{6,}|\z)",
        RegexOptions.Singleline);

    // The question line of the GuruTemplate prompt ("Usuario:{Question}").
    private static readonly Regex QuestionLine = new(@"^\s*Usuario:(?<q>[^\n]*)", RegexOptions.Multiline);

    private static readonly Regex Word = new(@"[\p{L}\p{N}]+");

    /// <summary>The answer to the last user message of a chat (FromUser false: assistant or system message).</summary>
    public static string Answer(IEnumerable<(bool FromUser, string Content)> messages)
    {
        var list = messages.Where(m => !string.IsNullOrWhiteSpace(m.Content)).ToList();
        var request = list.LastOrDefault(m => m.FromUser).Content ?? list.LastOrDefault().Content ?? string.Empty;
        var question = Question(request);
        var questionWords = Words(question).ToHashSet();

        var quotes = list
            .SelectMany(m => Passage.Matches(m.Content))
            .Select(m => (Source: Source(m.Groups["file"].Value, m.Groups["page"].Value), Text: m.Groups["text"].Value))
            .Where(p => !string.IsNullOrWhiteSpace(p.Text))
            .Select((p, rank) => (p.Source, p.Text, Rank: rank, Shared: Words(p.Text).Distinct().Count(questionWords.Contains)))
            .OrderByDescending(p => p.Shared).ThenBy(p => p.Rank)
            .Take(MaxPassages)
            .Where((p, i) => i == 0 || p.Shared > 0)
            .Select(p => $"{p.Source} \"{Quote(p.Text, questionWords)}\"")
            .ToList();

        // A request with no passages in that form (e.g. a Semantic Kernel prompt with its context inline) is quoted as a whole.
        var inline = quotes.Count == 0 && list.Count > 0 ? Quote(string.Join("\n", list.Select(m => m.Content)), questionWords) : null;

        var answer = new StringBuilder();
        answer.Append("Question: ").Append(question).Append('\n');
        if (inline != null)
            answer.Append("From what was given: \"").Append(inline).Append('"');
        else if (quotes.Count == 0)
            answer.Append("No knowledge passages came with this question, so there is nothing to answer it from.");
        else
        {
            answer.Append("From the passages given:");
            foreach (var quote in quotes)
                answer.Append("\n- ").Append(quote);
        }

        // The GuruTemplate prompt asks for these two tags at the end; the Chat reads them.
        if (request.Contains("<SummaryAnswer>", StringComparison.Ordinal))
            answer.Append("\n<SummaryQuestion>").Append(question).Append("</SummaryQuestion>")
                .Append("\n<SummaryAnswer>").Append(quotes.Count == 0 ? "No passages." : quotes[0]).Append("</SummaryAnswer>");

        return answer.ToString();
    }

    /// <summary>The text cut after whitespace into pieces of a few words; joined again they give the text back.</summary>
    public static IEnumerable<string> Chunks(string text) =>
        Regex.Matches(text ?? string.Empty, @"\s*\S+\s*")
            .Select((m, i) => (m.Value, Group: i / WordsPerChunk))
            .GroupBy(w => w.Group, w => w.Value)
            .Select(g => string.Concat(g));

    /// <summary>Lower-cased, accent-free words of the text, hashed into buckets and counted, then L2-normalised.</summary>
    public static float[] Embed(string text, int dimensions)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(dimensions);
        var vector = new float[dimensions];
        foreach (var word in Words(text))
            vector[Fnv1a(word) % (uint)dimensions] += 1;

        var norm = MathF.Sqrt(vector.Sum(v => v * v));
        if (norm > 0)
            for (var i = 0; i < vector.Length; i++)
                vector[i] /= norm;
        return vector;
    }

    private static string Question(string request)
    {
        var line = QuestionLine.Match(request);
        var question = line.Success && !string.IsNullOrWhiteSpace(line.Groups["q"].Value)
            ? line.Groups["q"].Value
            : request.Length <= 500
                ? request
                : request.Split('\n').LastOrDefault(l => Word.IsMatch(l)) ?? string.Empty;
        return Shorten(Collapse(question.Trim().TrimStart('#')), MaxQuoteLength);
    }

    private static string Source(string file, string page) =>
        int.TryParse(page.Trim(), out var number) && number > 0 ? $"[{file.Trim()}, page {number}]" : $"[{file.Trim()}]";

    // The sentences of the passage sharing the most words with the question (in their order), else its beginning.
    private static string Quote(string text, HashSet<string> questionWords)
    {
        var sentences = Regex.Split(text, @"(?<=[.!?;:])\s+|\n")
            .Select(Collapse)
            .Where(s => s.Length > 0)
            .Select((s, i) => (Text: s, Index: i, Shared: Words(s).Distinct().Count(questionWords.Contains)))
            .ToList();
        var best = sentences.Where(s => s.Shared > 0)
            .OrderByDescending(s => s.Shared).ThenBy(s => s.Index)
            .Take(2)
            .OrderBy(s => s.Index)
            .Select(s => s.Text)
            .ToList();
        return Shorten(best.Count > 0 ? string.Join(" … ", best) : Collapse(text), MaxQuoteLength);
    }

    private static IEnumerable<string> Words(string text)
    {
        var folded = new StringBuilder();
        foreach (var c in (text ?? string.Empty).Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                folded.Append(char.ToLowerInvariant(c));

        // Words of one or two letters are mostly articles and prepositions: left out.
        return Word.Matches(folded.ToString())
            .Select(m => m.Value)
            .Where(w => w.Length >= 3 || w.All(char.IsDigit));
    }

    private static uint Fnv1a(string word)
    {
        var hash = 2166136261u;
        foreach (var b in Encoding.UTF8.GetBytes(word))
            hash = (hash ^ b) * 16777619u;
        return hash;
    }

    private static string Collapse(string text) => Regex.Replace(text, @"\s+", " ").Trim();

    private static string Shorten(string text, int length) => text.Length <= length ? text : text[..length].TrimEnd() + "…";
}
