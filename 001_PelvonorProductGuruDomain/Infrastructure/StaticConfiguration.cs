namespace Pelvonor.Product.Guru.Infrastructure
{
    public static class StaticConfiguration
    {
        /// <summary>File extensions a bot's knowledge base accepts (with the leading dot).</summary>
        public static readonly List<string> AcceptedFilesExtensions = new() { ".txt", ".pdf", ".docx", ".pptx", ".csv", ".cs", ".xml", ".xlsx" };

        /// <summary>Markup tags a model answer may carry that become plain line breaks in a document.</summary>
        public static readonly List<string> ReplaceTags = new() { "<br/>", "<br>", "</br>", "<br />" };

        /// <summary>Language models a bot can be set to use.</summary>
        public static readonly List<string> ModelTypes = new() { "gpt-4o", "gpt-4o-mini" };
    }
}
