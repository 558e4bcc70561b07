using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Pelvonor.Product.Guru.Application.SemanticKernel.SemanticFunctions
{
    /// <summary>
    /// PromptBooster is a utility class designed to improve a prompt for a given textual context using a SemanticKernel.
    /// It defines a natural language prompt for the improvement, processes the input context, and invokes the kernel to obtain the improved prompt.
    /// The result is then stripped of its markdown code fences.
    /// </summary>
    public class PromptBooster
    {
        // Define the prompt for the SemanticKernel.
        private const string ContextAnswerExtractorFunctionDefinition = @"
     ANALYZE THE DATA FROM THE GIVEN CONTEXT, RETURN A JSON LIST WITH ONE OBJECT , THE OBJECT HAS THE FIELDS ID, PROMPT, ACCURACY LEVEL (1-100) FOR EXTRACTING THE DATA, 
     ,THE WAY THE PROMPT WERE IMPROVED AND IMPROVEDPROMPT (THIS IS THE NEW PROMPT IMPROVED BASED ON THE ORIGINAL PROMPT, THIS NEW PROMPT CAN'T BE THE SAME AS THE ORIGINAL PROMPT), (ANSWER ALWAYS IN THE SAME LANGUAGE IN WICH THE FIELD PROMPT IS WRITTEN). Emit [done] when done.

    # Start
    # About Context:This text is about peoples and where they were born
    # Context:Mateo born in Cuba, United States is his residence
    # Prompt: (209224-242-2424) Where is the birth country of Mateo?
    # Expected Result: Cuba

    [{
        'ID': '209224-242-2424'
        'Prompt':'What is the birth country?',
        'Accuracy': '100',
        'Description': 'The improvement made to the prompt involved removing the specific individual's name to maintain a more generalized and adaptable question.' ,
        'ImprovedPrompt':'Please provide the country of birth.'
    }]
    [done]


    #{{$about}}

    #{{$input}}
    ";

        /// <summary>
        /// MaxTokens 200 allows only a short reply, enough for the single object the prompt asks
        /// for; a longer reply is cut off. Generation stops at "[done]", and zero temperature and
        /// TopP keep output as repeatable as the model allows.
        /// </summary>
        private static KernelFunction GetFunction(Kernel kernel)
        {
            var func = kernel.CreateFunctionFromPrompt(
                promptTemplate: ContextAnswerExtractorFunctionDefinition,
                new OpenAIPromptExecutionSettings()
                {
                    MaxTokens = 200,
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
                description: "Turns natural language into key, value pairs prompt improved");

            return func;
        }

        /// <summary>
        /// Run the semantic function, invoking the prompt improver on the given context.
        /// </summary>
        /// <param name="kernel">The kernel used to run the semantic function.</param>
        /// <param name="input">The input context holding the prompt to improve.</param>
        /// <param name="about">The subject matter of the context.</param>
        /// <returns>A string containing the improved prompt.</returns>
        public static async Task<string?> Run(Kernel kernel, string input, string about)
        {
            // These keys must match the {{$input}} and {{$about}} placeholders in the template.
            var context = new KernelArguments();
            context["input"] = input;
            context["about"] = about;

            var result =  await kernel.InvokeAsync(GetFunction(kernel), context);

            // Removes the marker, then any trailing backticks. TrimEnd treats "```" as the single
            // character '`'.
            var output = result.GetValue<string>()?.Replace("[done]", "").TrimEnd("```".ToArray());

            // Removes the remaining fences. The JSON is not parsed here, so callers receive the
            // model's text as it is, minus fences and marker.
            output = output?.Replace("```json", "").Replace("```", "");

            return output;
        }
    }
}
