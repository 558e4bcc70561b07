/*
 * Builds a prompt-based kernel function that asks the model to describe a document's sections and
 * subsections as JSON, runs it on the supplied text, and normalizes the reply. Run creates the
 * function anew through GetFunction on each call, invokes it, and passes the text to
 * HandleSerializeResult. That method pulls every ```json fenced block from the reply and merges
 * their Sections into one serialized DocumentStructureResponse. If no block is found or any block
 * cannot be read into sections, the reply comes back as plain text with fence markers stripped, so
 * callers may get either form.
 */
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Microsoft.SemanticKernel;
using Newtonsoft.Json;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels.Responses;
using System.Text.RegularExpressions;

namespace Pelvonor.Product.Guru.Application.SemanticKernel.SemanticFunctions
{
    public class DocumentStructure
    {

        /// <summary>
        /// The model is told to end with [done], the same marker GetFunction sets as a stop
        /// sequence. The {{$input}} placeholder at the end is filled by the template engine from
        /// the "input" argument.
        /// </summary>
        private const string ContextAnswerExtractorFunctionDefinition = @"

          ANALYZE THE STRUCTURE OF THE PROVIDED CONTEXT AND DESCRIBE ITS SECTIONS AND FOR EVERY SECTION ITS SUBSECTIONS, RETURN A JSON LIST WITH OBJECTS ,
          THIS OBJECT HAS THE NEXT FIELDS TITLE (NAME OF THE SECTION),WORDCOUNT (AMMONT OF WORDS FOR THAT SECTION),PARAGRAPHCOUNT (AMMOUNT OF PARAGRAPHT OF THAT SECTION),
          PROMPT(CREATE A SHORTER PROMPTS TO GENERATE THAT SECTION),
          GENERATEPARAGRAPH(USING THE PROMPT AND THE CONTEXT , PROPOSE A PARAGRAPH NOT TO EXTENSE FOR THE SECTION THAT REPLICATES THE TONE OF THE ORIGINAL DOCUMENT AND HAS THE HIGHEST COSINE),
          SUBSECTIONS (THIS IS A LIST OF ALL SUBSECTIONS THAT THE CURRENT SECTION HAS AND THIS IS ALSO AN OBJECT THAT HAVE TITLE (NAME OF THE SUBSECTION),WORDCOUNT (AMMONT OF WORDS FOR THAT SUBSECTION),PARAGRAPHCOUNT (AMMOUNT OF PARAGRAPHT OF THAT SUBSECTION),
          PROMPT(CREATE A SHORTER PROMPTS TO GENERATE THAT SUBSECTION),GENERATEPARAGRAPH (USING THE PROMPT AND THE CONTEXT , PROPOSE A PARAGRAPH NOT TO EXTENSE FOR THE SUBSECTION THAT REPLICATES THE TONE OF THE ORIGINAL DOCUMENT AND HAS THE HIGHEST COSINE), )          
          TAKE IN CONSIDERATION THAT THE SECTIONS CAN BE SPECIFIED WITH ROMAN NUMERALS, LETTERS AND ORDINALS, IN A INTERCHANGHANBLE WAY
          RETURN THE JSON LIST WITH ALL THE SECTION AND SUBSECTION 
          
          ANSWEAR IN THE SAME LANGUAGE OF THE ORIGINAL DOCUMENT OR CONTEXT AND USE THIS STRUCTURE BELLOW AS A GUIDELINE 

          EMIT [done] WHEN YOU DONE.

          {         
          'Sections':
           [
           {
            'Title': 'SECTION TITLE',
            'ParagraphCount.: NUMBER OF PARAGRAPH FOR THE SECTION,
            'WordCount.: NUMBER OF WORDS FOR THE SECTION,
            'Prompt': 'SHORT PROMPT TO GENERATE THAT SECTION',
            'GeneratedParagraph':'This memorandum outlines the outcomes from the tax compliance services provided for the 2023 calendar year. All amounts mentioned are in Mexican Pesos (MXP). Our work was based on the company’s accounting records, assuming transactions are recorded per Accounting Standards. Verifying the completeness of these records was outside our review scope',
            'Subsections': 
             [
                {
                 'title': 'Subsection Title',
                 'WordCount': X,
                 'ParagraphCount': Y,
                 'ContentPrompt': 'Short prompt to generate content',
                 'GeneratedParagraph': 'Generated paragraph with the highest cosine similarity'
               }
            ]         
        }
         ]
         }
         [done]
       
         #{{$input}}    
        ";

        /// <summary>
        /// Temperature and TopP at zero keep replies as repeatable as the service allows. MaxTokens
        /// caps the reply at 4000 tokens, so a document with many sections can be cut off before
        /// the closing fence; the regex then finds no block and the text fallback is used.
        /// </summary>
        private static KernelFunction GetFunction(Kernel kernel)
        {
            return kernel.CreateFunctionFromPrompt(ContextAnswerExtractorFunctionDefinition,
                new OpenAIPromptExecutionSettings()
                {
                    MaxTokens = 4000,
                    Temperature = 0,
                    TopP = 0,
                    PresencePenalty = 0,
                    FrequencyPenalty = 0,
                    StopSequences = new List<string>() { "[done]" }
                }, description: "Turns natural language into key, value pairs extractor");
        }

        /// <summary>
        /// No state is kept between calls, because the function is rebuilt every time.
        /// </summary>
        public static async Task<string> Run(Kernel kernel, string input, string about)
        {
            var arguments = new KernelArguments();
            arguments.Add("input", input);
            arguments.Add("about", about);
            // InvokeAsync renders the template with these arguments and sends it to the chat
            // service registered in the kernel.
            var answer = await kernel.InvokeAsync(GetFunction(kernel), arguments);
            var resultString = answer.GetValue<string>();
            return HandleSerializeResult(resultString);
        }
        private static string HandleSerializeResult(string str)
        {
            // Remove `[done]` keyword
            str = str?.Replace("[done]", "");

            // Null or empty replies are returned unchanged before the try, so the regex never runs
            // on null.
            if (string.IsNullOrEmpty(str))
                return str;
            try
            {
                // Singleline lets the dot match newlines. The lazy .*? ends each match at the
                // nearest closing fence, so "```json{A}``` text ```json{B}```" gives two matches
                // and not one that spans both.
                string pattern = @"```json(.*?)```";
                MatchCollection matches = Regex.Matches(str, pattern, RegexOptions.Singleline);
                // Throwing here sends a reply without fenced JSON to the text fallback in the
                // catch block.
                if (matches.Count == 0)
                    throw new System.Exception("No Matches Found");


                // Starting with an empty list lets AddRange run on the first block.
                var result = new DocumentStructureResponse { Sections = new List<Section>() };
                foreach (Match match in matches)
                {
                    // Group 1 is the text between the markers, including the newline after "json",
                    // which the JSON reader skips as whitespace.
                    var jsonString = match.Groups[1].Value;

                    var answers = JsonConvert.DeserializeObject<DocumentStructureResponse>(jsonString);
                    // Sections from every block are appended in the order the blocks appear. A
                    // block that reads as null, or has no Sections, throws here and falls back to
                    // text.
                    result.Sections.AddRange(answers.Sections);
                }

                return JsonConvert.SerializeObject(result);
            }
            catch (System.Exception ex)
            {
                // Trim ```json from the start if it exists
                str = Regex.Replace(str, "^```json", "");
                // Trim ``` from the end if it exists
                str = str?.TrimEnd("```".ToArray());

                // This also catches fences that are not at the exact start or end, such as a block
                // preceded by prose. For example, "```json\n{...}\n```" becomes "\n{...}\n".
                str = str?.Replace("```json", "").Replace("```", "");
                return str;
            }
        }
    }
}
