// Stand-in for the Azure OpenAI service (the language model behind the Azure.AI.OpenAI 1.0-beta client),
// which cannot be had here. It writes nothing of its own: a chat answer quotes the question and the parts
// of the knowledge passages it was given that share the most words with it; an embedding is the text's
// hashed word counts, so cosine similarity ranks passages sharing words with a query higher. The Semantic Kernel
// functions that ask for a JSON list (key-value extraction, prompt booster) get one, computed the same way.

using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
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

    // The input lines of the SemanticServices functions: "Questions:\n {json}" (KeyValueExtract), "Prompts:\n [json]"
    // (PromptBooster), then "Context:\n {the file's read text}" up to the end.
    private static readonly Regex Questions = new(@"Questions:[ \t]*\r?\n[ \t]*(?<json>\{[^\r\n]*\})");
    private static readonly Regex Prompts = new(@"Prompts:[ \t]*\r?\n[ \t]*(?<json>\[[^\r\n]*\])");
    private static readonly Regex Context = new(@"Context:[ \t]*\r?\n(?<text>.*)", RegexOptions.Singleline);

    // The GuruTemplate.NextQuestions instruction's example: ****question|question|question****.
    private static readonly Regex NextQuestionsExample = new(@"\*{4}[^*|\n]+\|[^*|\n]+\|[^*|\n]+\*{4}");

    // What the stand-in quoted in an earlier answer ([source] "text"): the summary step hands such answers back as passages.
    private static readonly Regex QuotedText = new(@"\]\s*""(?<text>[^""]+)""");

    private static readonly string[] QuestionForms = ["What about \"{0}\"?", "Which source says \"{0}\"?"];

    private record PromptToBoost(string Id, string Prompt, string ExpectedValue);

    /// <summary>The answer to the last user message of a chat (FromUser false: assistant or system message).</summary>
    public static string Answer(IEnumerable<(bool FromUser, string Content)> messages)
    {
        var list = messages.Where(m => !string.IsNullOrWhiteSpace(m.Content)).ToList();
        var request = list.LastOrDefault(m => m.FromUser).Content ?? list.LastOrDefault().Content ?? string.Empty;
        // Semantic Kernel HTML-encodes the inputs it renders into a prompt.
        if (Extraction(WebUtility.HtmlDecode(request)) is { } extraction)
            return extraction;

        var question = Question(request);
        var questionWords = Words(question).ToHashSet();

        var passages = list
            .SelectMany(m => Passage.Matches(m.Content))
            .Select(m => (Source: Source(m.Groups["file"].Value, m.Groups["page"].Value), Text: m.Groups["text"].Value))
            .Where(p => !string.IsNullOrWhiteSpace(p.Text))
            .ToList();
        var quotes = passages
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

        // The GuruTemplate.NextQuestions instruction asks for three more questions at the end; the Chat shows them as badges.
        if (NextQuestionsExample.IsMatch(request))
            answer.Append("\n****").Append(string.Join("|", NextQuestions(passages.Select(p => p.Text), questionWords))).Append("****");

        // The GuruTemplate prompt asks for these two tags at the end; the Chat reads them.
        if (request.Contains("<SummaryAnswer>", StringComparison.Ordinal))
            answer.Append("\n<SummaryQuestion>").Append(question).Append("</SummaryQuestion>")
                .Append("\n<SummaryAnswer>").Append(quotes.Count == 0 ? "No passages." : quotes[0]).Append("</SummaryAnswer>");

        return answer.ToString();
    }

    /// <summary>
    /// The JSON list that the key-value extraction (one item per question) or the prompt booster (one item per prompt) asks
    /// for, read from the context sentences sharing the most words with each; null for any other request.
    /// </summary>
    private static string Extraction(string request)
    {
        var context = Context.Match(request);
        var questions = Questions.Match(request);
        var prompts = Prompts.Match(request);
        if (!context.Success || !questions.Success && !prompts.Success)
            return null;

        var blocks = Blocks(context.Groups["text"].Value.Trim());
        if (questions.Success)
            return JsonSerializer.Serialize(JsonSerializer.Deserialize<Dictionary<string, string>>(questions.Groups["json"].Value)
                .Select(q =>
                {
                    var (source, text, found, total) = Closest(blocks, q.Value);
                    return new
                    {
                        Key = q.Key,
                        Value = text,
                        Accuracy = total == 0 ? 0 : 100 * found / total,
                        Description = $"Extracted from {source}, sharing {found} of the {total} words of the question",
                        Source = source,
                        IsUncertain = found == 0
                    };
                }));

        return JsonSerializer.Serialize(JsonSerializer.Deserialize<List<PromptToBoost>>(prompts.Groups["json"].Value)
            .Select(p =>
            {
                var (source, text, _, _) = Closest(blocks, p.Prompt);
                var expected = Words(p.ExpectedValue).ToHashSet();
                var held = Words(text).Where(expected.Contains).ToHashSet();
                var promptWords = Words(p.Prompt).ToHashSet();
                var added = Word.Matches(text).Select(m => m.Value)
                    .Where(w => Words(w).Any(f => (held.Count == 0 || held.Contains(f)) && !promptWords.Contains(f)))
                    .DistinctBy(w => w.ToLowerInvariant())
                    .Take(4)
                    .ToList();
                return new
                {
                    Id = p.Id,
                    Prompt = p.Prompt,
                    Accuracy = expected.Count == 0 ? 0 : 100 * held.Count / expected.Count,
                    Description = $"The sentence of {source} closest to the prompt holds {held.Count} of the {expected.Count} words of the expected value; the improved prompt adds words of that sentence",
                    ImprovedPrompt = added.Count > 0
                        ? $"{p.Prompt.Trim()} (mentioning {string.Join(", ", added)})"
                        : $"{p.Prompt.Trim()} Quote the words of the context that answer it."
                };
            }));
    }

    // The file's read text as OcrProcessDocuments stores it (FileName, Blocks of Page and Text), else the context as one block.
    private static List<(string Source, string Text)> Blocks(string context)
    {
        try
        {
            var read = JsonDocument.Parse(context).RootElement;
            var file = (read.TryGetProperty("FileName", out var name) ? name.GetString() : null) ?? "the context";
            return read.GetProperty("Blocks").EnumerateArray()
                .Select(b => (Source(file, b.GetProperty("Page").ToString()), b.GetProperty("Text").GetString() ?? string.Empty))
                .ToList();
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or KeyNotFoundException)
        {
            return [("[the context]", context)];
        }
    }

    // The block sharing the most words with the text, its sentences closest to it, and how many of the text's words it holds.
    private static (string Source, string Text, int Found, int Total) Closest(List<(string Source, string Text)> blocks, string text)
    {
        var words = Words(text).ToHashSet();
        var best = blocks
            .Select((b, i) => (b.Source, b.Text, Index: i, Found: Words(b.Text).Where(words.Contains).Distinct().Count()))
            .OrderByDescending(b => b.Found).ThenBy(b => b.Index)
            .FirstOrDefault();
        return (best.Source ?? "[the context]", Quote(best.Text ?? string.Empty, words, onlyBest: true), best.Found, words.Count);
    }

    // An earlier answer of the stand-in read as the text it quoted, one quote a line; any other passage as it is.
    private static string Unquoted(string text) =>
        text.TrimStart().StartsWith("Question:", StringComparison.Ordinal)
            ? string.Join("\n", QuotedText.Matches(text).Select(m => m.Groups["text"].Value))
            : text;

    // Three questions on the passages' sentences (those least like the question first), named by their first words:
    // what each says, then which source says it.
    private static IEnumerable<string> NextQuestions(IEnumerable<string> passages, HashSet<string> questionWords)
    {
        var topics = passages
            .SelectMany(p => Regex.Split(Unquoted(p), @"(?<=[.!?;:])\s+|\n|…"))
            .Select((s, i) => (Words: Word.Matches(s).Select(m => m.Value).ToList(), Index: i, Shared: Words(s).Distinct().Count(questionWords.Contains)))
            .Where(s => s.Words.Count >= 3)
            .OrderBy(s => s.Shared).ThenBy(s => s.Index)
            .Select(s => string.Join(" ", s.Words.Take(8)))
            .DistinctBy(t => t.ToLowerInvariant())
            .ToList();
        return QuestionForms.SelectMany(form => topics.Select(topic => string.Format(form, topic))).Take(3);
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

    // The sentences of the passage sharing the most words with the question (in their order), else its beginning;
    // onlyBest: only those sharing as many as the best one.
    private static string Quote(string text, HashSet<string> questionWords, bool onlyBest = false)
    {
        var sentences = Regex.Split(text, @"(?<=[.!?;:])\s+|\n")
            .Select(Collapse)
            .Where(s => s.Length > 0)
            .Select((s, i) => (Text: s, Index: i, Shared: Words(s).Distinct().Count(questionWords.Contains)))
            .ToList();
        var most = sentences.Select(s => s.Shared).DefaultIfEmpty().Max();
        var best = sentences.Where(s => s.Shared > 0 && (!onlyBest || s.Shared == most))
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
