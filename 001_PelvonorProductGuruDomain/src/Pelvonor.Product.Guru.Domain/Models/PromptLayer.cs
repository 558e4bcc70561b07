/*
 * Models the layers that make up a prompt, and the shapes of the replies for prompt improvement
 * and question answering. PromptLayer is the root, combining source documents, the user message,
 * extra context and behavior settings. Settings nests a Knowledge scope and a FallbackResponse.
 * PromptBoostedResponse and QandAResponse each carry a decimal accuracy and a description beside
 * their content.
 */
using System.Collections.Generic;

namespace Pelvonor.Product.Guru.Domain
{
    public class Document
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public string Page { get; set; }
        public string Extract { get; set; }
    }

    public class Prompt
    {
        public string Message { get; set; }
    }

    public class Context
    {
        public string Information { get; set; }
    }

    public class FallbackResponse
    {
        public string Company { get; set; }
        public string Person { get; set; }
    }

    public class Knowledge
    {
        public string Scope { get; set; }
        public bool AllowOutsideKnowledge { get; set; }
    }

    public class Settings
    {
        public string Behavior { get; set; }
        public string Role { get; set; }
        public string Priority { get; set; }
        public Knowledge Knowledge { get; set; }
        public bool PrioritizeReferences { get; set; }
        public bool IncludeReferences { get; set; }
        /// <summary>
        /// Free text, unlike the two bool reference flags above it.
        /// </summary>
        public string HowShowReferences { get; set; }
        public bool PreventInvention { get; set; }
        public FallbackResponse FallbackResponse { get; set; }
    }

    /// <summary>
    /// Neither the Documents list nor any nested object is created here, so each one is null until
    /// it is assigned.
    /// </summary>
    public class PromptLayer
    {
        public List<Document> Documents { get; set; }
        public Prompt Prompt { get; set; }
        public Context Context { get; set; }
        public Settings Settings { get; set; }
    }

    public class PromptBoostedResponse
    {
        public Guid Id { get; set; }
        public string Prompt { get; set; }
        public decimal Accuracy { get; set; }
        public string Description { get; set; }
        public string ImprovedPrompt { get; set; }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty object.
    /// </summary>
    public class PromptEvaluationResponse
    {
    }

    public class QandAResponse
    {
        public Guid Key { get; set; }
        public string Value { get; set; }
        public decimal Accuracy { get; set; }
        public string Description { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Flags an answer as uncertain, separately from its Accuracy value.
        /// </summary>
        public bool IsUncertain { get; set; }
    }
}
