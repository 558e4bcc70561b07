/*
 * Response describing a document outline as a list of sections. Each section has a title, word and
 * paragraph counts, a prompt, generated text and subsections. Subsection repeats those fields but
 * has no list of its own, so the outline is at most two levels deep.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Responses
{
    public class DocumentStructureResponse
    {
        public List<Section> Sections { get; set; }
    }

    public class Section
    { 
        public string Title { get; set; }
        public int WordCount { get; set; }
        public int ParagraphCount { get; set; }
        public string Prompt { get; set; }
        public string GeneratedParagraph { get; set; }
        public List<Subsection> Subsections { get; set; }
    }

    public class Subsection
    { 
        public string Title { get; set; }
        public int WordCount { get; set; }
        public int ParagraphCount { get; set; }
        public string Prompt { get; set; }
        public string GeneratedParagraph { get; set; }
    }
}
