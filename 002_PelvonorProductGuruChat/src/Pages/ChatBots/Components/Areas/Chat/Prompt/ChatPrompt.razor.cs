/*
 * Renders the chat prompt box and sends the user's prompt to the bot. Text comes from the
 * textarea, from a chosen prompt template, or from a prompt pushed through
 * ChangePromptInputStateServices. Each send adds a user message and an empty bot placeholder to
 * the shared chat message state, then calls PromptService with a trimmed slice of the earlier
 * conversation. Answers arrive later over a SignalR hub connection and fill that placeholder by
 * id, while file events update the knowledge base state. The connection is checked, and restarted
 * if needed, before sends and on every render, and Dispose detaches the handlers kept in fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using LORVELOR.Guru.Framework.Base.Extensions;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Global;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.BaseStateServices;
using Pelvonor.Product.Guru.Chat.Pages.ChatBots.Modals;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Chat.StateServices.EventSubscriptions;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Chat.Pages.ChatBots.Components.Areas.Chat.Prompt
{
    #region Class
    /// <summary>
    /// This class will show the Prompt box, allow user to send prompt and get answer
    /// </summary>
    public partial class ChatPrompt: ChatMessageBaseStateServices, IDisposable
    {
        #region Parameter
        /// <summary>
        /// Raised by ToggleComponents so the parent decides which components to show or hide.
        /// </summary>
        [Parameter]
        public EventCallback OnToggleComponents { get; set; }
        #endregion
        #region Inject
        [Inject]
        PromptTemplateStateServices PromptTemplateState { get; set; }
        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }
        #endregion
        #region Property
        /// <summary>
        /// Gets its OnRowSelected callback in OnInitializedAsync and is opened by OpenSavedPrompt.
        /// </summary>
        private ModalSelectPromptTemplate ModalSelectPrompt { get; set; }
        ElementReference _textareaRef;
        /// <summary>
        /// Starts at one line and is reset to 24px on each submit; HandleInput overwrites it with
        /// the height read back from JavaScript.
        /// </summary>
        string _textareaHeight = "24px";
        string? InputMessage { get; set; }
        string? BackupInputMessage { get; set; }
        /// <summary>
        /// Handlers are kept in fields so Dispose can unsubscribe the same delegate instances;
        /// passing a new lambda to -= would not match the one that was added.
        /// </summary>
        private Action? _promptInputChangedHandler;
        private Action? _contactBotChangedHandler;
        private Func<Exception?, Task>? _hubClosedHandler;
        #endregion
        #region Configuration
        /// <summary>
        /// Implement Init
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            // block cache version
            var resource = $"/assets/js/pages/Components/InputPrompt.js?v={DateTime.Now.Ticks}";
            // The ticks query string makes the URL different on each load, so the browser fetches
            // the script again instead of reusing a cached copy.
            await JsRuntime.InvokeVoidAsync("import", resource);

            _promptInputChangedHandler = async () => await SendToServer();
            _contactBotChangedHandler = async () => await UpdateChatPrompt();
            ChangePromptInputStateServices.OnStateChanged += _promptInputChangedHandler;
            ContactBotStateServices.OnStateChanged += _contactBotChangedHandler;
            // Choosing a template copies its MessageContent into the input. InvokeAsync is used
            // because the event may be raised outside the renderer's context.
            PromptTemplateState.OnStateChanged += async () => {
                InputMessage = PromptTemplateState.PromptTemplate.MessageContent;
                await InvokeAsync(StateHasChanged);
            };

            // The modal callback is attached only in non-external conversations; selecting a row
            // runs the JavaScript closeToggle on the "chatinputmorecollapse" element.
            if (!ExternalConversation.StateValue)
            {
                ModalSelectPrompt.OnRowSelected = async () =>
                {
                    await JsRuntime.InvokeVoidAsync("closeToggle", "chatinputmorecollapse");
                };
            }

            // The connection is established and the hub listeners are added before the user can
            // send anything.
            await CheckServerConnection();
        }

        /// <summary>
        /// Send message to service
        /// </summary>
        /// <returns></returns>
        private async Task SendToServer()
        {
            // Runs when ChangePromptInputStateServices raises its event. If any existing message
            // already has exactly this text, nothing is sent, so a repeated event for the same
            // prompt does not submit it twice.
            string? prePrompt = ChangePromptInputStateServices.GetPrompt();

            if (ChatMessagesStateService.Messages.Any(x => x.Message == prePrompt))
            { return; }

            // Reuses the typed-prompt path by placing the pushed prompt into InputMessage before
            // calling SubmitPrompt.
            InputMessage = prePrompt;

            await SubmitPrompt();
        }

        /// <summary>
        /// Implements Render
        /// </summary>
        /// <param name="firstRender"></param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The connection is checked after every render, but the Closed handler is attached
            // only on the first render, so it is added once per component instance.
            await CheckServerConnection();

            // Aplicar listerner para reconexao dos sockets
            if (firstRender)
            {
                _hubClosedHandler = async (error) => await ReconnectHub(error);
                HubConnectionContainer.GetHubConnection().Closed += _hubClosedHandler;
            }
        }

        /// <summary>
        /// Check connection with Server
        /// </summary>
        /// <returns></returns>
        private async Task CheckServerConnection()
        {
            // Loops only while the state is Disconnected. After each start, Login is sent with the
            // JWT and "ChatBot". If StartAsync throws, the exception propagates to the caller. In
            // states such as Connecting the loop is skipped and only the listeners are ensured.
            while (HubConnectionContainer.GetHubConnection().State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Disconnected)
            {
                await HubConnectionContainer.GetHubConnection().StartAsync();
                await HubConnectionContainer.GetHubConnection().SendCoreAsync("Login", new[] { Configurations.JwtToken, "ChatBot" });
            }

            AddHubListeners();
        }

        /// <summary>
        /// Add Listener to HUB
        /// </summary>
        private void AddHubListeners()
        {
            // HubConnectionEvents.ChatEventsListen is a shared flag, so handlers are registered on
            // the connection once rather than on every call. Without it, each server message would
            // be handled once per registration. The lambdas capture the component instance that
            // registered them.
            if (!HubConnectionEvents.ChatEventsListen)
            {
                HubConnectionContainer.GetHubConnection().On<string, Guid>("ReceiveMessage", async (message, messageId) => {
                    await RealtimeFromServer(message, messageId);
                });

                HubConnectionContainer.GetHubConnection().On<List<Guid>, Guid>("ReceiveSourceFile", async (message, messageId) => {
                    await HandleSourceFile(message, messageId);
                });

                HubConnectionContainer.GetHubConnection().On<Guid>("UpdateFile", async (contactBotId) => {
                    await FileChangeFromServer(contactBotId);
                });
                
                HubConnectionEvents.ChatEventsListen = true;
            }
        }

        /// <summary>
        /// Receive the Message from Server using Websockets
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        private async Task RealtimeFromServer(string message, Guid messageId)
        {
            try
            { 
                // Answers are ignored when there are no messages or the text is empty, because
                // they can only update an existing placeholder.
                if (ChatMessagesStateService == null || !ChatMessagesStateService.Messages.Any() || string.IsNullOrEmpty(message))
                { return; }

                ChatMsg? currentMessage = ChatMessagesStateService.Messages.FirstOrDefault(x => x.Id == messageId);
                
                if (currentMessage == null)
                { return; }

                // The new text is set on a clone, and the clone is passed to Add; the stored
                // message object is not changed in place.
                ChatMsg? newMessage = currentMessage!.Clone()!;
                //Check for Personal Informations
                if (message.Contains("[JSON-PiiEntityRecognitionResults]"))
                {
                    // The marker is removed and the rest of the text is parsed as JSON. The shown
                    // message becomes a blocked notice with the redacted text, where asterisks
                    // become dashes (for example "call ***" shows as "call ---"). The detected
                    // entities are kept on the message.
                    message = message.Replace("[JSON-PiiEntityRecognitionResults]", "");
                    PiiEntityRecognitionResults? piiResults = System.Text.Json.JsonSerializer.Deserialize<PiiEntityRecognitionResults>(message);
                    message = "Blocked, detected Personally Identifiable Information in :<br><br><br>" + piiResults.RedactedText.Replace("*", "-");
                    newMessage.PersonalInformation = piiResults.Entities;
                }
                newMessage.Message = message;
                await ChatMessagesStateService.Add(newMessage);
            }
            catch (Exception ex)
            {
                // Any failure, such as JSON that does not parse, is written to the console rather
                // than thrown back into the hub callback.
                Console.WriteLine(ex.Message + "    " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Get the source of file and handle informtion to display user
        /// </summary>
        /// <param name="filesId"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        private async Task HandleSourceFile(List<Guid> filesId, Guid messageId)
        {
            // Source files are not shown in external conversations.
            if (ExternalConversation.StateValue)
            { return; }

            await KnowledgeBaseStateService.HandleSource(filesId);
        }

        /// <summary>
        /// Monitor the file state and update the contactBot, because it can be used without the ContactBotstateServices
        /// </summary>
        /// <param name="contactBotId"></param>
        /// <returns></returns>
        private async Task FileChangeFromServer(Guid contactBotId)
        {
            //Refresh list is a file is update and its contact bot, because it can be using without the chatbotstateservices
            if (ContactBotStateServices.Bot.Id == contactBotId)
            {
                // The file list is reloaded only when the update concerns the bot now selected,
                // but the component re-renders in every case.
                await KnowledgeBaseStateService.RefreshListFromServer();
            }
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Removes the prompt-input, contact-bot and hub-closed handlers stored in the fields.
        /// </summary>
        public async void Dispose()
        {
            ChangePromptInputStateServices.OnStateChanged -= _promptInputChangedHandler;
            ContactBotStateServices.OnStateChanged -= _contactBotChangedHandler;

            HubConnectionContainer.GetHubConnection().Closed -= _hubClosedHandler;
        }
        /// <summary>
        /// Define a delay and wait for reconnect with random time
        /// </summary>
        private async Task ReconnectHub(Exception? e)
        {
            if(e != null)
            {
                Console.WriteLine(e.Message);
            }
            // Next(0,5) returns 0 to 4, so the wait before restarting is 0, 1000, 2000, 3000 or
            // 4000 ms.
            await Task.Delay(new Random().Next(0,5) * 1000);
            await HubConnectionContainer.GetHubConnection().StartAsync();
            // Listeners are re-ensured after the restart; the shared flag stops them being
            // registered twice.
            AddHubListeners();
        }
        private async Task UpdateChatPrompt()
        {
            await CheckServerConnection();
            // Runs when the contact bot changes: it checks the connection and tidies the pending
            // input with the TrimStartEndNewlinesAndBr extension.
            InputMessage = InputMessage.TrimStartEndNewlinesAndBr();
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleInput()
        {
            // JavaScript resizes the textarea, and the resulting height is read back and stored so
            // it is kept across renders.
            await JsRuntime.InvokeVoidAsync("resizeTextarea", _textareaRef);
            _textareaHeight = await JsRuntime.InvokeAsync<string>("getTextareaHeight", _textareaRef);
            StateHasChanged();
        }
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Shift+Enter appends a newline and moves the caret to the end, while plain Enter
            // submits. Both do nothing while the input is empty.
            if (e.Key == "Enter" && e.ShiftKey && !string.IsNullOrEmpty(InputMessage))
            {
                InputMessage += System.Environment.NewLine;
                await JsRuntime.InvokeVoidAsync("moveCursorToEnd", _textareaRef);
                await InvokeAsync(StateHasChanged);
            }
            else if (e.Key == "Enter" && !string.IsNullOrEmpty(InputMessage))
            {
                await SubmitPrompt();
            }
        }

        /// <summary>
        /// Send the prompt to service and get the answer
        /// </summary>
        /// <returns></returns>
        private async Task SubmitPrompt()
        {
            await CheckServerConnection();
            try
            {
                // Shrinks the textarea back to one line for the next prompt.
                _textareaHeight = "24px";
                User? user = AuthStateServices.GetAuthenticatedUser();

                Guid userId = Guid.Empty;
                string? displayName = "";
                string? tenantName = "";
                Guid tenantId = Guid.Empty;
                string? userEmail = "";

                // The signed-in user's identity is used only outside external conversations and
                // when a user exists. In every other case the message is sent as "anonymous" with
                // empty ids.
                if (!ExternalConversation.StateValue && user is not null)
                {
                    userId = user.Id;
                    displayName = user.Name;
                    tenantId = user.CurrentTenantId;
                    tenantName = user.CurrentTenantName;
                    userEmail = user.Email;
                }
                else
                {
                    userId = Guid.Empty;
                    displayName = "anonymous";
                    tenantId = Guid.Empty;
                    tenantName = "anonymous";
                }


                // Line feeds are removed, so "a\nb" is sent as "ab". The input is cleared before
                // the awaits below so the box empties at once.
                string prompt = InputMessage!.Replace("\n", "");
                InputMessage = null;

                var playGround = PlaygroundStateService.Playground;

                // The same id is used as the user message's Id and PartitionKey, and the bot
                // placeholder points back to it through PromptId.
                Guid actualPromptId = Guid.NewGuid();

                await ChatMessagesStateService.Add(new ChatMsg
                {
                    TenantId = tenantId,
                    TenantName = tenantName,
                    ContactName = ContactBotStateServices.Bot.Name,
                    ContactUserId = ContactBotStateServices.Bot.Id,
                    UserId = userId,
                    UserEmail = displayName,
                    Message = prompt!.Trim(),
                    AuthorType = ContactType.User,
                    ContactType = ContactType.Bot,
                    CreatedAt = DateTime.UtcNow,
                    Id = actualPromptId,
                    PartitionKey = actualPromptId.ToString(),
                    Playground = playGround
                });

                Guid messageId = Guid.NewGuid();

                // This empty bot message is the placeholder that RealtimeFromServer finds by
                // messageId and fills with the answer.
                await ChatMessagesStateService.Add(new ChatMsg
                {
                    TenantId = tenantId,
                    TenantName = tenantName,
                    ContactName = ContactBotStateServices.Bot.Name,
                    ContactUserId = ContactBotStateServices.Bot.Id,
                    UserId = userId,
                    UserEmail = displayName,
                    Message = "",
                    AuthorType = ContactType.Bot,
                    ContactType = ContactType.Bot,
                    CreatedAt = DateTime.UtcNow,
                    Id = messageId,
                    PartitionKey = messageId.ToString(),
                    Playground = playGround,
                    PromptId = actualPromptId
                });

                await CheckServerConnection();
                var chats = new List<ChatMsg>();

                try
                {
                    // History covers the same playground and bot, oldest first. It leaves out the
                    // new prompt and any message with empty text, which includes the placeholder
                    // just added.
                    var previousConversation =
                                        ChatMessagesStateService.Messages.Where(
                                                x => x.Playground == playGround &&
                                                x.ContactUserId == ContactBotStateServices.Bot.Id &&
                                                !string.IsNullOrEmpty(x.Message) &&
                                                x.Id != actualPromptId)
                                            .OrderBy(x => x.CreatedAt)
                                            .Distinct()
                                     .ToList();

                    if (previousConversation.Any())
                    {
                        // Clone is applied before the bot messages are edited below.
                        chats = previousConversation.Clone()!;

                        // Keeps the first 2 and last 4 messages, and Distinct drops any that fall
                        // in both parts. With five messages m1 to m5, the parts are m1, m2 and m2
                        // to m5, giving m1 to m5. With ten messages the result is m1, m2 and m7 to
                        // m10.
                        var topList = chats.Take(2);
                        var bottomList = chats.TakeLast(4);
                        chats = topList.Concat(bottomList).Distinct().ToList();

                        foreach (var msg in chats.Where(msg => msg.AuthorType == ContactType.Bot))
                        {
                            // Where a bot reply has a SummaryAnswer, that summary is sent in place
                            // of the full reply.
                            msg.Message = string.IsNullOrEmpty(msg.SummaryAnswer) ? msg.Message : msg.SummaryAnswer;
                        }
                    }
                }
                catch (Exception)
                {
                }
               
                // If building the history threw, whatever chats held at that point is sent. The
                // answer itself comes back through the hub's ReceiveMessage under messageId.
                await PromptService.AnswerPrompt(prompt.Trim(),
                    ContactBotStateServices.Bot.Id,
                    messageId,
                    chats,
                    playGround,
                    ExternalConversation.StateValue);

                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Errors in the send path are logged to the console and not rethrown to the UI
                // event.
                Console.WriteLine($"Error: {ex.Message}----{ex.StackTrace}");
            }
        }

        private async Task CleanChat()
        {
            // Replaces the shared message list with a new empty list, which clears the chat for
            // everything that reads this state.
            ChatMessagesStateService.Messages = new List<ChatMsg>();
            await InvokeAsync(StateHasChanged);
        }
        private async Task ToggleComponents() 
        {
            await OnToggleComponents.InvokeAsync();
        }

        private async Task OpenSavedPrompt()
        {
            // Opens the saved-prompt modal; a selection then reaches InputMessage through the
            // PromptTemplateState handler.
            await ModalSelectPrompt.Instance.Open();
            await InvokeAsync(StateHasChanged);
        }

        #endregion
    }

    #endregion
}
