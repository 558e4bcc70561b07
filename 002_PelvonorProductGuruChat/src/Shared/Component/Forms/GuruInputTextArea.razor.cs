/*
 * Makes a text area usable with @bind-Value: Value, ValueChanged, and ValueExpression form the
 * binding, and unmatched attributes are captured for the markup to pass on.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;

namespace Pelvonor.Product.Guru.Chat.Shared.Component.Forms
{
    public partial class GuruInputTextArea
    {
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }

        private async Task HandleChange(ChangeEventArgs e)
        {
            // A null event value stays null; the local value is set before the parent is told, so
            // the component renders the new text even if the parent ignores the callback.
            Value = e.Value?.ToString();
            await ValueChanged.InvokeAsync(Value);
        }
    }
}
