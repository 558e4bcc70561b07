using System.Text.RegularExpressions;
using Microsoft.SemanticKernel;
using Newtonsoft.Json;
using Pelvonor.Product.Guru.Domain;
using System.Linq;
using Microsoft.SemanticKernel.Connectors.OpenAI;

namespace Pelvonor.Product.Guru.Application.SemanticKernel.SemanticFunctions
{
    /// <summary>
    /// KeyValueExtract is a utility class designed to extract key-value pairs from a given textual context using a SemanticKernel.
    /// It defines a natural language prompt for extraction, processes the input context, and invokes the kernel to perform the extraction operation.
    /// The extraction results are then post-processed to ensure they are correctly formatted.
    /// </summary>
    public class KeyValueExtract
    {
        // Define the prompt for the SemanticKernel.
        private const string ContextAnswerExtractorFunctionDefinition = @"
    EXTRACT DATA FROM GIVEN CONTEXT, ALWAYS RETURN A JSON LIST AS THE EXAMPLE GIVEN WITH THE PROPERTIES KEY, VALUE, ACCURACY LEVEL (1-100) OF RESPONSE BASED ON DATA, 
    DESCRIPTION THE LINE FROM SOURCE, 
    SOURCE, THE TEXT FROM THE CONTEXT THAT YOU BELIEVE IS RELEVANT TO ANSWER THIS QUESTION, ALSO, IF THE RESULT IS A SUM, PLEASE INDICATE ALL THE QUANTITIES THAT WERE ADDED TOGETHER 
    AND ISUNCERTAIN, IS THERE IN THE SOURCE MORE THAN ONE VALUE (true) IF NOT (false).
    IF VALUE IS THE RESULT OF AN ADDITION, VERIFY THAT THE RESULT IS THE TOTAL SUM OF ALL CONSIDERED QUANTITIES 
    THE PROPERTIES VALUE, DESCRIPTION AND SOURCE MUST BE WRITTEN IN THE SAME LANGUAGE AS THE QUESTION IS WRITTEN. Emit [done] when done.

    # Start
    # About Context:This text is about peoples and where they were born
    # Context:Mateo born in Cuba
    # (209224-242-2424) Who Born In Cuba?

    [{'Key':'209224-242-2424',
      'Value':'Mateo',
      'Accuracy':'100',
      'Description':'Extracted from this text area (Mateo born in Cuba)',
      'Source': 'Mateo born in Cuba',
      'IsUncertain': false
    }]
    [done] 

    # Start
    # About Context: This text contains the details of invoices
    # Context: Returnable container: $513.0000 + $293.8800 + $741.7200 + $24.9400 + $1,296.0000 + $882.0000, Returnable lid: $353.0900, Returnable pallet: $583.1000.
    # (10001-303-3033) Provide The total of the invoice?

    [{
      'Key': '10001-303-3033',
      'Value': '3757.63',
      'Accuracy': '75',
      'Description': 'Extracted from the sum of the invoice details',
      'Source': '$513.0000 + $293.8800 + $741.7200 + $24.9400 + $1,296.0000 + $882.0000 + $353.0900 + $583.1000',
      'IsUncertain': true
    }]
    [done]

    #{{$about}}

    #{{$input}}
    ";

        /// <summary>
        /// Temperature 0 and TopP 0 keep replies as repeatable as the model allows. Generation
        /// stops at the "[done]" marker the prompt asks for. MaxTokens caps the reply at 4000
        /// tokens.
        /// </summary>
        private static KernelFunction GetFunction(Kernel kernel)
        {
            var func = kernel.CreateFunctionFromPrompt(
                promptTemplate: ContextAnswerExtractorFunctionDefinition,
                new OpenAIPromptExecutionSettings()
                {
                    MaxTokens = 4000,
                    Temperature = 0,
                    TopP = 0,
                    PresencePenalty = 0,
                    FrequencyPenalty = 0,
                    StopSequences = new List<string>
                    {
                        "[done]"
                    }
                },
                functionName: null,
                description: "Turns natural language into key, value pairs extractor");

            return func;
        }

        /// <summary>
        /// Run the semantic function, invoking the text extractor to find key-value pairs from the given context.
        /// </summary>
        /// <param name="kernel">The kernel used to run the semantic function.</param>
        /// <param name="input">The input context from which to extract key-value pairs.</param>
        /// <param name="about">The subject matter of the context.</param>
        /// <returns>A string containing the extracted key-value pairs.</returns>
        public static async Task<string?> Run(Kernel kernel, string input, string about)
        {
            // These keys must match the {{$input}} and {{$about}} placeholders in the template.
            var context = new KernelArguments();
            context["input"] = input;
            context["about"] = about;

            var result = await kernel.InvokeAsync(GetFunction(kernel), context);

            var output = result.GetValue<string>();

            var returned = HandleSerializeResult(output);
            return returned;
        }

        /// <summary>
        /// If the reply holds one or more fenced json blocks, each is parsed as a list of
        /// QandAResponse and all are merged into one JSON array. Otherwise the fences are stripped
        /// and the raw text is returned. A null or empty reply is returned unchanged.
        /// </summary>
        private static string? HandleSerializeResult(string? str)
        {
            // The marker is removed in case it appears in the reply text.
            str = str?.Replace("[done]", "");

            if(string.IsNullOrEmpty(str))
            {
                return str;
            }

            try
            {
                // Singleline lets "." span newlines, so multi-line JSON is captured. The lazy
                // ".*?" makes each fence pair its own match; two blocks of one item each give an
                // array of two.
                var pattern = @"```json(.*?)```";
                var matches = Regex.Matches(str, pattern, RegexOptions.Singleline);

                if(matches.Count == 0)
                {
                    // Sends a reply without fenced blocks to the text fallback below.
                    throw new Exception("No Matches Found");
                }

                var returned = new List<QandAResponse>();

                foreach (Match match in matches)
                {
                    var jsonString = match.Groups[1].Value;
                    var qandaresponses = JsonConvert.DeserializeObject<List<QandAResponse>>(jsonString);

                    // A block that fails to parse, or parses to null, makes AddRange or the
                    // deserializer throw. The whole reply then goes to the fallback, and blocks
                    // already parsed are dropped.
                    returned.AddRange(qandaresponses);
                }

                return JsonConvert.SerializeObject(returned);
            }
            catch (Exception)
            {
                // TrimStart and TrimEnd treat these strings as character sets. Any leading run of
                // the characters `, j, s, o and n is removed, and so are any trailing backticks.
                str = str?.TrimStart("```json".ToArray()).TrimEnd("```".ToArray());

                // Removes any fences left in the middle of the text.
                str = str?.Replace("```json", "").Replace("```", "");

                return str;
            }
        }
    }
}
