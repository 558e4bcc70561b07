/*
 * Keeps the chat message list and merges streamed bot text into it. Add appends new greetings,
 * user messages and empty bot placeholders as they are. A message whose Id is already stored has
 * its text appended to the stored text, and the combined text is processed: follow-up questions
 * are pulled from "****" markers, code blocks and markdown become HTML, knowledge-base file names
 * become references, and end or alert markers are applied. The results are then copied onto the
 * stored message. Every change to the list or to a message raises NotifyChanged.
 */
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.StateServices.KnowledgeBases;
using Pelvonor.Product.Guru.Infrastructure;
using Markdig;
using System.Text.RegularExpressions;
using Markdown = Markdig.Markdown;
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using LORVELOR.Guru.Framework.Base.Extensions;

namespace Pelvonor.Product.Guru.Chat.StateServices;

public class ChatMessagesStateService : StateServiceBase
{
    /// <summary>
    /// Set to true by ClearByBotId and back to false when Add appends a new message.
    /// </summary>
    public bool Cleared { get; set; } = false;
    private List<ChatMsg> _messages = new();
    private readonly KnowledgeBaseStateService _knowledgeBaseStateService;

    public ChatMessagesStateService(KnowledgeBaseStateService knowledgeBaseStateService)
    {
        _knowledgeBaseStateService = knowledgeBaseStateService;
    }

    public List<ChatMsg> Messages
    {
        get { return _messages; }
        set
        {
            _messages = value;
            NotifyChanged();
        }
    }

    public void ClearByBotId(Guid botId)
    {
        // Removes only that bot's messages and leaves the others in place.
        _messages.RemoveAll(x => x.ContactUserId == botId);
        Cleared = true;
        NotifyChanged();
    }

    public Task Add(ChatMsg msg)
    {
        // Bot replies arrive in chunks that share one Id, so a match means this call continues an
        // existing message.
        var foundedMessage = _messages.FirstOrDefault(x => x.Id == msg.Id);
        if (foundedMessage is not null)
        {
            // Later steps see the whole text so far, not just the chunk; stored "Hello " plus
            // chunk "world" gives "Hello world".
            msg.Message = foundedMessage.Message + msg.Message;
            var nextQuestions = new List<string>();
            if (msg.Message.Contains("****"))
            {
                // start is the index just past the first "****" marker.
                var start = msg.Message.IndexOf("****") + "****".Length;
                if (!msg.Message.Contains("****"))
                {
                    msg.Message = msg.Message.Substring(0, start);
                }
                else
                {
                    var end = msg.Message.LastIndexOf("****");
                    // Needs two separate markers; in "Answer ****A|B|C****" the text "A|B|C"
                    // yields three questions.
                    if (end > start)
                    {
                        var questions = msg.Message.Substring(start, end - start);
                        nextQuestions.AddRange(questions.Split('|'));
                        msg.NextQuestions = nextQuestions;
                        // The question text becomes a space, leaving "**** ****", which is then
                        // removed; the example leaves "Answer ".
                        msg.Message = msg.Message.Replace(questions, " ").Replace("**** ****", "");
                    }
                }
            }
        }
        else
        {
            if (msg.IsGreeting)
            {
                _messages.Add(msg);

                Cleared = false; NotifyChanged();
                return Task.CompletedTask;
            }
            // User messages and empty bot placeholders are stored without formatting; later chunks
            // with the same Id are merged into them.
            if (msg.AuthorType == ContactType.User || (msg.AuthorType == ContactType.Bot && string.IsNullOrEmpty(msg.Message)))
            {
                _messages.Add(msg);
                Cleared = false; NotifyChanged();
                return Task.CompletedTask;
            }
        }
        MarkDownToCodeStyle(msg);

        if (msg.NextQuestions.Any())
        {
            // Once questions were found, leftover markers from partial chunks are removed.
            msg.Message = msg.Message.Replace("****", "");
        }

        // File names are matched as substrings, ignoring accents, case and the name's outer
        // spaces.
        var files = _knowledgeBaseStateService.SourceFiles.Where(file => msg.Message.RemoveAccents().ToLower().Contains(file.FileName.RemoveAccents().ToLower().Trim()));
        foreach (var file in files)
        {
            msg.References ??= new List<SourceReference>();
            // Adds a reference for a file only once, keyed by file name, across chunks.
            if (msg.References.All(x => x.Name != file.FileName))
            {
                msg.References.Add(new SourceReference() { KnowledgeId = file.Id, Name = file.FileName, Extension = file.Extension, Position = 0 });
            }
        }
        // Fewer than three questions are dropped; two parsed questions leave an empty list.
        if (msg.NextQuestions.Count < 3)
        {
            msg.NextQuestions = new List<string>();
        }
        // The summary is read before CleanSummary and the marker removal alter the text.
        if (msg.Message.Contains("[End Message]"))
        {
            (_, var summaryQuestion, var summaryAnswer) = HtmlStringManager.GetSummaryData(msg.Message);
            msg.SummaryAnswer = summaryAnswer;
            msg.SummaryQuestion = summaryQuestion;
            msg.Completed = true;
            msg.Message = HtmlStringManager.CleanSummary(msg.Message);
            msg.Message = msg.Message.Replace("[End Message]", "").Replace("****", "").Replace("|||", "");
        }
        // Alert markers complete the message and are swapped for an alert entry.
        if (msg.Message.Contains("[No Knowledge Bases]"))
        {
            msg.Completed = true;
            msg.AlertMessages.Add(new AlertMessage("Information", "You need to upload at least one source of information."));
            msg.Message = msg.Message.Replace("[No Knowledge Bases]", "").Replace("****", "").Replace("|||", "");
        }
        if (msg.Message.Contains("[Unpublished Knowledge Bases]"))
        {
            msg.Completed = true;
            msg.AlertMessages.Add(new AlertMessage("Information", "To test your sources, activate the playground or publish at least one."));
            msg.Message = msg.Message.Replace("[Unpublished Knowledge Bases]", "").Replace("****", "").Replace("|||", "");
        }
        // Aplicar formatos respetando la estructura del HTML
        msg.Message = Regex.Replace(msg.Message, @"(?<=\.\d)\s", "<br>");
        // Splits run-together list items onto new lines, e.g. "Intro..- item" becomes
        // "Intro.<br/>- item".
        msg.Message = msg.Message.Replace("..- ", ".<br/>- ").Replace(".-", ".<br/>-").Replace("::- ", ":<br/>- ");
        msg.Message = ConvertToBoldFormat(msg.Message);
        msg.Message = InsertBreakAfterFirstPoint(msg.Message);
        msg.Message = ReplaceBoldMarkdownWithHtml(msg.Message);

        if (msg.Message.Contains("[Plugin:Compare]"))
        {
            msg.Message = msg.Message.Replace("[Plugin:Compare]", "");
            msg.Actions ??= new List<PluginAction>();
            // The Compare action is added at most once, even if later chunks repeat the marker.
            if (msg.Actions.All(x => x.Plugin != "Compare"))
            {
                msg.Actions.Add(new PluginAction() { Action = "Detailed comparison", Plugin = "Compare", Parameter = $"/compare?messageId={msg.Id}" });
            }
        }
        // Adds the style class only once, so repeated chunks don't stack class attributes.
        if (msg.Message.Contains("<table") && !msg.Message.Contains("<table class=\"table table-dark table-overflow\""))
        {
            msg.Message = msg.Message.Replace("<table", "<table class=\"table table-dark table-overflow\"");
        }

        msg.Message = msg.Message.Replace("\n", "<br>");
        // The stored list item is what the UI renders, so each result is copied onto it.
        foundedMessage.Message = msg.Message;
        foundedMessage.Actions = msg.Actions;
        foundedMessage.Completed = msg.Completed;
        foundedMessage.References = msg.References;
        foundedMessage.SummaryAnswer = msg.SummaryAnswer;
        foundedMessage.SummaryQuestion = msg.SummaryQuestion;
        foundedMessage.NextQuestions = msg.NextQuestions;
        foundedMessage.AlertMessages = msg.AlertMessages;
        foundedMessage.PersonalInformation = msg.PersonalInformation;
        NotifyChanged(); return Task.CompletedTask;
    }

    /// <summary>
    /// The pattern is anchored at the text start, so only a leading numbered title is bolded: "1.
    /// Price: low" becomes "&lt;b&gt;1. Price:&lt;/b&gt; low".
    /// </summary>
    public static string ConvertToBoldFormat(string input)
    {
        string pattern = @"^(\d+\.\s[^:]+:)";
        Match match = Regex.Match(input, pattern);

        if (match.Success)
        {
            string title = match.Groups[1].Value;
            string boldTitle = $"<b>{title}</b>";
            return input.Replace(title, boldTitle);
        }

        return input;
    }

    public static string InsertBreakAfterFirstPoint(string input)
    {
        string pattern = @"(\.\d+\.\s[A-Z][^\.]*\.)";
        // Finds a period followed by a numbered sentence that starts with a capital and passes
        // each match to ReplaceFirst with "." and ".<br>". Then ":1. " becomes ":<br>1. ".
        return Regex.Replace(input, pattern, m => m.Groups[1].Value.ReplaceFirst(".", ".<br>")).Replace(":1. ", ":<br>1. ");
    }

    public string ReplaceBoldMarkdownWithHtml(string input)
    {
        // The lazy match handles several spans: "**a** and **b**" becomes "<b>a</b> and <b>b</b>".
        string pattern = @"\*\*(.+?)\*\*";
        string replacement = "<b>$1</b>";

        string result = Regex.Replace(input, pattern, replacement);

        return result;
    }

    /// <summary>
    /// Renders fenced code blocks through Markdig. Stored text already has "&lt;br&gt;" in place of
    /// line breaks, so these are turned back into newlines inside each block before rendering.
    /// Blocks that contain "html" after the opening fence are left as they are.
    /// </summary>
    private static void MarkDownToCodeStyle(ChatMsg msg)
    {
        if (string.IsNullOrEmpty(msg.Message))
            return;

        string pattern = @"(```)(.+?)(```)";

        // Without Singleline, "." does not cross a newline, so a block must start and end on one
        // line of the text.
        foreach (Match match in Regex.Matches(msg.Message, pattern, RegexOptions.Multiline))
        {
            if (match.Groups.Count >= 3)
            {
                var codeBlock = match.Groups[0].Value.Replace("<br>", "\n");
                // ignore html markdown
                if (!codeBlock.ToLower().Trim().StartsWith("```") || codeBlock.ToLower().Trim().IndexOf("html", 3, StringComparison.OrdinalIgnoreCase) < 3)
                {
                    string replacement = Markdown.ToHtml(codeBlock);
                    msg.Message = msg.Message.Replace(match.Groups[0].Value, replacement);
                }
            }
        }

        // Espacios mal interpretados por el html, se reemplazan solo si no se encontro ningún bloque de código    
        if (!msg.Message.Contains("<pre>"))
            msg.Message = msg.Message.Replace("\n", "<br>");
    }

    /// <summary>
    /// Turns every newline into "&lt;br&gt;" and then puts the original newlines back inside each
    /// &lt;pre&gt; block.
    /// </summary>
    public string ReplaceNewlinesExceptPre(string input)
    {
        // Regex to find <pre>...</pre> blocks
        MatchCollection preMatches = Regex.Matches(input, @"<pre>.*?</pre>", RegexOptions.Singleline);

        // First, replace all newlines with <br>
        string result = input.Replace("\n", "<br>");

        // Now, for each match of a <pre> block, restore the original content inside it
        foreach (var match in preMatches)
        {
            // Each block is searched for in its converted form and swapped for the version with
            // newlines.
            string preBlock = match.ToString();
            // Restore original newlines in the <pre> block, replacing <br> back to \n
            string preBlockRestored = preBlock.Replace("<br>", "\n");

            // Re-insert the restored <pre> block into the converted result
            result = result.Replace(preBlock.Replace("\n", "<br>"), preBlockRestored);
        }

        return result;
    }
}
