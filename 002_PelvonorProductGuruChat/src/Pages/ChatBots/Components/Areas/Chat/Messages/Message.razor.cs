/*
 * Code-behind for one chat message. It takes the message and four modal callbacks from its parent,
 * passes a clicked follow-up question to the prompt-change state service, and downloads a source
 * document by fetching its base64 content and handing it to a JavaScript "DownloadFile" function.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Utils;
using Pelvonor.Product.Guru.Domain;
using static Humanizer.In;
using ContactType = Pelvonor.Product.Guru.Domain.ContactType;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.Messages;

public partial class Message : ChatMessageBaseStateServices
{
    [Inject] private Auth.ClaimsChecker ClaimsChecker { get; set; }

    [Parameter] public EventCallback ShowLikeFeedbackModal { get; set; }
    [Parameter] public EventCallback ShowDislikeFeedbackModal { get; set; }
    [Parameter] public EventCallback ShowSavePromptTemplate { get; set; }
    [Parameter] public EventCallback ShowSaveMessageModal { get; set; }

    [Parameter] public ChatMsg Msg { get; set; }

    private ElementReference receivedMessageRef;

    private static string ActionHref(string parameter)
    {
        return Uri.TryCreate(parameter, UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? parameter
            : null;
    }

    private void ClickPromptNextQuestion(string prompt)
    {
        ChangePromptInputStateServices.ChangePrompt(prompt);
    }

    private async Task DownloadSource(Guid docRefKnowledgeId, string fileName, string extension)
    {
        var base64 = await KnowledgeBaseStateService.DownloadFile(docRefKnowledgeId, false);

        // The name is joined with a dot, so "guide" and "pdf" give "guide.pdf". An extension
        // passed as ".pdf" would produce "guide..pdf".
        await JsRuntime.InvokeVoidAsync("DownloadFile", base64, fileName + "." + extension);
    }
}
