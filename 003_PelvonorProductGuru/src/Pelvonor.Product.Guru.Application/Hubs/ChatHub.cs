/*
 * Tracks which SignalR connections belong to which token session and pushes chat events to them.
 * OnConnectedAsync records a row for each new connection using the identity on the HTTP request.
 * Login then validates a bearer token and stamps its token id on the row for that connection. The
 * send and close methods look up every connection stored under a session id, which is a token id,
 * and message each one. All of this state lives in the client service, not in the hub, because a
 * SignalR hub instance lasts for only one call.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Pelvonor.Product.Guru.Application.SignalR;
using Pelvonor.Product.Guru.Domain.SignalR;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;

namespace Pelvonor.Product.Guru.Application.Hubs
{
    public class ChatHub : Hub
    {
        /// <summary>
        /// Store of connection rows keyed by e-mail, connection id and token id. Every method here
        /// reads or writes it, so it is the only memory shared between calls and connections.
        /// </summary>
        private readonly ISignalRClientServices _signalRClientServices;
        private readonly IQueueService _queueService;
        /// <summary>
        /// Gives the same token validation parameters the JWT bearer scheme uses. They are read by
        /// scheme name on each Login, so configuration changes are picked up.
        /// </summary>
        private readonly IOptionsMonitor<JwtBearerOptions> _jwtBearerOptions;

        public ChatHub(ISignalRClientServices signalRClientServices, IQueueService queueService, IOptionsMonitor<JwtBearerOptions> jwtBearerOptions)
        {
            _signalRClientServices = signalRClientServices;
            _queueService = queueService;
            _jwtBearerOptions = jwtBearerOptions;
        }

        /// <summary>
        /// ValidateToken throws when the token fails validation, and First throws when the e-mail
        /// or "JWT ID" claim is missing. In both cases the call ends with a hub error and no row
        /// changes.
        /// </summary>
        [HubMethodName("Login")]
        public async Task Login(string bearer, string page)
        {
            var handler = new JwtSecurityTokenHandler();
            handler.ValidateToken(bearer, _jwtBearerOptions.Get(JwtBearerDefaults.AuthenticationScheme).TokenValidationParameters, out var validatedToken);
            var token = (JwtSecurityToken)validatedToken;
            var email = token.Claims.First(c => c.Type == ClaimTypes.Email).Value;

            // Guid.Parse below throws a FormatException if this claim is not a GUID.
            var id = token.Claims.First(c => c.Type == "JWT ID").Value;

            // Looks up by e-mail together with this connection id. If nothing is found, for
            // example because OnConnectedAsync hit an exception and only logged it, the branch
            // below adds a fresh row.
            var clientOld = await _signalRClientServices.GetClient(email, Context.ConnectionId);
            if (clientOld == null)
            {
                await _signalRClientServices.AddClient(new Domain.SignalR.SignalRClient()
                {
                    Email = email,
                    ClientId = Context.ConnectionId,
                    Enabled = true,
                    TokenId = Guid.Parse(id),
                    Page = page
                    
                });
            }
            else if (clientOld.TokenId != Guid.Parse(id))
            {
                // the row OnConnectedAsync wrote for this connection (no token on it: "anonymous", no token id); an anonymous conversation token has that e-mail too
                clientOld.TokenId = Guid.Parse(id);
                await _signalRClientServices.UpdateClient(clientOld);
            }
        }

        
        /// <summary>
        /// Sends ReceiveMessage to every connection stored under the session's token id, with the
        /// arguments in the order message, then messageId. Any exception returns false, including a
        /// bad GUID or a send that fails partway. Connections earlier in the loop have already
        /// received the message by then.
        /// </summary>
        [HubMethodName("SendMessageToClient")]
        public async Task<bool> SendMessageToClient(string messageId, string message, string sessionId)
        {
            try
            {
                Console.WriteLine("SendMessageToClient");
                var clients = await _signalRClientServices.GetClient(Guid.Parse(sessionId));
                foreach (var client in clients)
                {
                    await Clients.Client(client.ClientId).SendAsync("ReceiveMessage", message, messageId);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
       
        /// <summary>
        /// Works like SendMessageToClient but sends the string list as a ReceiveSourceFile event.
        /// It returns false on any exception.
        /// </summary>
        [HubMethodName("SendFileSourceToClient")]
        public async Task<bool> SendFileSourceToClient(string messageId, List<String> message, string sessionId)
        {
            try
            {
                var clients = await _signalRClientServices.GetClient(Guid.Parse(sessionId));
                foreach (var client in clients)
                {
                    await Clients.Client(client.ClientId).SendAsync("ReceiveSourceFile", message, messageId);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Broadcasts to every connected client, not just one session, and passes only the bot id.
        /// </summary>
        [HubMethodName("FileWasUpdated")]
        public async Task FileWasUpdated(string connectionId,string contactBotId)
        {
            Console.WriteLine("FileWasUpdated");
            await Clients.All.SendAsync("UpdateFile", contactBotId);

        }

        /// <summary>
        /// Broadcasts to all connected clients, passing just the document id.
        /// </summary>
        [HubMethodName("DocumentBuilt")]
        public async Task DocumentBuilt(string connectionId, string documentId)
        {
            Console.WriteLine("DocumentBuilt");
            await Clients.All.SendAsync("DocumentBuilt", documentId);
            
        }

        /// <summary>
        /// Notifies each connection before deleting the rows, because after the delete the session
        /// lookup finds nobody to tell. There is no try/catch, so a bad GUID or a failed send
        /// throws to the caller and the rows are left in place.
        /// </summary>
        [HubMethodName("CloseSession")]
        public async Task<bool> CloseSession(string sessionId)
        {
            foreach (var client in await _signalRClientServices.GetClient(Guid.Parse(sessionId)))
            {
                Console.WriteLine("SendAsync CloseSession");
                await Clients.Client(client.ClientId).SendAsync("ReceiveCloseSession", sessionId);
            }

            await _signalRClientServices.DeleteClientsConnection(Guid.Parse(sessionId));
            return true;
        }

        /// <summary>
        /// Asks the service to drop the connections stored under this token id before it adds the
        /// new one. For anonymous connections that id is Guid.Empty. Page starts empty until Login
        /// supplies one. Any exception is only logged, so the connection stays open without a row.
        /// </summary>
        public override async Task OnConnectedAsync()
        {
            Console.WriteLine("HUB Conectado");
            try
            {
                var connectionData = await this.GetCurrent(Context.GetHttpContext()!);

                await _signalRClientServices.DeleteClientsConnection(connectionData.Item1);
                await _signalRClientServices.AddClient(new Domain.SignalR.SignalRClient()
                {
                    Email = connectionData.Item2,
                    ClientId = Context.ConnectionId,
                    Enabled = true,
                    TokenId = connectionData.Item1,
                    Page = ""
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Finds the row by connection id and removes connections by that row's token id. Any
        /// exception from the lookup or the delete is only logged, so a disconnect never fails.
        /// </summary>
        public override async Task OnDisconnectedAsync(Exception? exception)
        {
            Console.WriteLine("HUB Desconectado");
            try
            {
                var connection = await _signalRClientServices.GetClient(Context.ConnectionId);
                await _signalRClientServices.DeleteClientsConnection(connection.TokenId);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

        }

        /// <summary>
        /// Returns (token id, e-mail) for an authenticated user and (Guid.Empty, "anonymous")
        /// otherwise. Guid.Parse throws if the "JWT ID" claim is absent or is not a GUID, and
        /// OnConnectedAsync catches that.
        /// </summary>
        private async Task<Tuple<Guid, string>> GetCurrent(Microsoft.AspNetCore.Http.HttpContext context)
        {
            var user = context.User;
            if (user.Identity?.IsAuthenticated == true)
            {
                return new Tuple<Guid, string>(Guid.Parse(user.FindFirstValue("JWT ID")!), user.FindFirstValue(ClaimTypes.Email));
            }

            return new Tuple<Guid, string>(Guid.Empty, "anonymous");
        }
    }

}
