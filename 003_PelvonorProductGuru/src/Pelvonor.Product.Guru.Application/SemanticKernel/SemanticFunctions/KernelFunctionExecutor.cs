/*
 * Runs a caller-defined prompt as a kernel function and normalizes the reply into a JSON list of
 * QandAResponse. Run is an extension on Kernel. It builds the function from
 * SemanticFunctionProperties, invokes it with "input" and "about", and then parses every ```json
 * block as a list, merging the lists. When parsing fails, the raw text with fences removed is
 * returned.
 */
using Microsoft.SemanticKernel;
using Pelvonor.Product.Guru.Domain.Semantic;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Newtonsoft.Json;
using Pelvonor.Product.Guru.Domain;
using System.Text.RegularExpressions;
using System.Text.Json;

namespace Pelvonor.Product.Guru.Application.SemanticKernel.SemanticFunctions
{
    public static class KernelFunctionExecutor
    {

        private static KernelFunction GetFunction(Kernel kernel, SemanticFunctionProperties sfProperties)
        {
            // Both placeholders are appended after the caller's template, so "about" and then
            // "input" always end the rendered prompt, each preceded by '#'.
            var promptTemplate = sfProperties.PromptTemplate +
                "#{{$about}}\r\n                                           #{{$input}}";
            
            return kernel.CreateFunctionFromPrompt(promptTemplate,
                new OpenAIPromptExecutionSettings()
                {
                    MaxTokens=sfProperties.MaxTokenResponse ?? 4000,
                    Temperature = 0,
                    TopP = 0,
                    PresencePenalty = 0,
                    FrequencyPenalty = 0,
                    StopSequences = new List<string>() { "[done]" }
                }, description: sfProperties.Description);
        }

        public static async Task<string> Run(this Kernel kernel,
            string input, string about, SemanticFunctionProperties sfProperties)
        {
            var arguments = new KernelArguments();
            arguments.Add("input", input);
            arguments.Add("about", about);
            var answer = await kernel.InvokeAsync(GetFunction(kernel, sfProperties), arguments);
            var resultString = answer.GetValue<string>();
            return HandleSerializeResult(resultString);
        }
        private static string HandleSerializeResult(string str)
        {
            // Remove `[done]` keyword
            str = str?.Replace("[done]", "");

            // Null or empty text is returned before any regex work.
            if(string.IsNullOrEmpty(str))
                return str;
            try
            {
                string pattern = @"```json(.*?)```";
                MatchCollection matches= Regex.Matches(str, pattern, RegexOptions.Singleline);
                if (matches.Count==0)
                    throw new System.Exception("No Matches Found");


                // Each block must hold a JSON array. An object block throws and goes to the
                // fallback, and so does a literal null, through AddRange.
                var result=new List<QandAResponse>();
                foreach (Match match in matches)
                {
                    var jsonString = match.Groups[1].Value;

                    var answers=JsonConvert.DeserializeObject<List<QandAResponse>>(jsonString);
                    result.AddRange( answers);
                }

                // The merged lists are serialized as one array, so several blocks become a single
                // list.
                return JsonConvert.SerializeObject(result);
            }
            catch (System.Exception ex)
            {
                // Trim ```json from the start if it exists
                str = Regex.Replace(str, "^```json", "");
                // Trim ``` from the end if it exists
                str = str?.TrimEnd("```".ToArray());

                // Any fence markers left after trimming the start and end are removed, leaving
                // only the inner text.
                str = str?.Replace("```json", "").Replace("```", "");
                return str;
            }
        }
    }
}
