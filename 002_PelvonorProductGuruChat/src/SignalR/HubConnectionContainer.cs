/*
 * Keeps the current SignalR hub connection and re-logs the client in after the connection is
 * restored. The constructor and UpdateHubConnection each attach Closed, Reconnecting and
 * Reconnected handlers to the connection they store. Handlers on a replaced connection stay
 * attached but return early, because each one compares its own connection with the current one.
 * After a successful restart or an automatic reconnect, the handlers send "Login" with the shared
 * JWT token.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Pelvonor.Product.Guru.Chat.Global;

namespace Pelvonor.Product.Guru.Chat.SignalR
{
    public class HubConnectionContainer
    {
        private HubConnection _hubConnection;

        public HubConnectionContainer(HubConnection initialConnection)
        {
            _hubConnection = initialConnection;
            SubscribeToHubConnectionEvents();
        }

        public HubConnection GetHubConnection()
        {
            return _hubConnection;
        }

        public void UpdateHubConnection(HubConnection newConnection)
        {
            _hubConnection = newConnection;
            SubscribeToHubConnectionEvents();
        }

        private void SubscribeToHubConnectionEvents()
        {
            // The handlers capture this connection, so later they can tell whether it is still the
            // current one.
            var connection = _hubConnection;
            _hubConnection.Closed += async (error) =>
            {
                if (connection != _hubConnection) return;
                Console.WriteLine("Connection closed. Attempting to reconnect...");
                
                // Retries until the connection leaves Disconnected; a failed StartAsync only waits
                // for the next pass.
                while (_hubConnection.State == HubConnectionState.Disconnected)
                {
                    // Next(0, 5) gives 0 to 4, so each retry waits 0, 1, 2, 3 or 4 seconds.
                    await Task.Delay(new Random().Next(0, 5) * 1000); // Attempt to reconnect after a delay
                    try
                    {
                        await _hubConnection.StartAsync();
                    }
                    catch (Exception e) when (e is not ObjectDisposedException)
                    {
                        // still unreachable: attempt again after the next delay
                    }
                }
                // The server session is new after a restart, so the client must log in again
                // before the hub is usable.
                await _hubConnection.SendAsync("Login", Configurations.JwtToken, "ChatBot");
            };

            // Only logs; the client's automatic reconnect does the work, and the Reconnected
            // handler logs in again afterward.
            _hubConnection.Reconnecting += error =>
            {
                Console.WriteLine("Connection lost. Reconnecting...");
                Console.WriteLine("Reconectando...");
                
                return Task.CompletedTask;
            };

            _hubConnection.Reconnected += async newConnectionId =>
            {
                if (connection != _hubConnection) return;
                Console.WriteLine("Reconnected successfully. New connection ID: " + newConnectionId);
                await _hubConnection.SendAsync("Login", Configurations.JwtToken, "ChatBot");
            };
        }
    }
}
