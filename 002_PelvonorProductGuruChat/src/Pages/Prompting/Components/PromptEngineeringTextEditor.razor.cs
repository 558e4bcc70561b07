/*
 * Holds the editor's text: LoadHTMLContent replaces it (null becomes empty) and re-renders,
 * GetText returns it as a finished task, and Instance exposes the component itself to a parent.
 */
using Microsoft.AspNetCore.Components;

namespace Pelvonor.Product.Guru.Chat.Pages.Prompting.Components
{
    public partial class PromptEngineeringTextEditor
    {
        [Parameter] public string Title { get; set; }

        public PromptEngineeringTextEditor Instance => this;

        private string _text = string.Empty;

        public async Task LoadHTMLContent(string content)
        {
            _text = content ?? string.Empty;
            await InvokeAsync(StateHasChanged);
        }

        public Task<string> GetText()
        {
            return Task.FromResult(_text);
        }
    }
}
