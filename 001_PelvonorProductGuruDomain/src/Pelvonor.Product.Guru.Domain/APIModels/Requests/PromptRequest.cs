/*
 * Chat request holding prior messages, a new prompt, message, token and bot ids, the user, a
 * playground flag, a source and optional tag filters.
 */
namespace Pelvonor.Product.Guru.Domain.APIModels.Requests
{
    public class PromptRequest
    {
        /// <summary>
        /// Messages starts as an empty list rather than null, and both tag filters stay null.
        /// </summary>
        public PromptRequest()
        {
            Messages = new List<ChatMsg>();
            FilterAllTags = null;
        }
        public List<ChatMsg>? Messages { get; set; }
        public string? Prompt { get; set; }
        public Guid MessageId { get; set; }
        public Guid TokenId { get; set; }
        public Guid ContactBotId { get; set; }
        public string UserName { get; set; }
        public bool Playground { get; set; }
        public string Source { get; set; }
        public List<Tag>? FilterAllTags { get; set; }
        public List<Tag>? FilterAnyTags { get; set; }
    }
}
