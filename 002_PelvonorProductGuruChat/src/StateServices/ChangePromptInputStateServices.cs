/*
 * Keeps the current prompt text and notifies listeners when it changes.
 */
using Pelvonor.Product.Guru.Chat.StateServices.Base;
using Pelvonor.Product.Guru.Chat.Utils;
using LORVELOR.Guru.Framework.Base.Extensions;

namespace Pelvonor.Product.Guru.Chat.StateServices
{
    public class ChangePromptInputStateServices : StateServiceBase
    {
        private string _prompt;

        public ChangePromptInputStateServices()
        {
            this._prompt = "";
        }

        public void ChangePrompt(string prompt)
        {
            // Setting the same text returns early, so no change notification fires.
            if (_prompt == prompt) return;

            _prompt = prompt;
            NotifyChanged();
        }

        public string GetPrompt()
        {
            // The stored text stays raw; trimming happens only on read.
            return _prompt.TrimStartEndNewlinesAndBr();
        }
    }
}
