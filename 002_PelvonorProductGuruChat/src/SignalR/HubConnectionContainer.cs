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
            _hubConnection.Closed += async (error) =>
            {
                Console.WriteLine("Connection closed. Attempting to reconnect...");
                
                await Task.Delay(new Random().Next(0, 5) * 1000); // Attempt to reconnect after a delay
                await _hubConnection.StartAsync();
                await _hubConnection.SendAsync("Login", Configurations.JwtToken, "ChatBot");
            };

            _hubConnection.Reconnecting += error =>
            {
                Console.WriteLine("Connection lost. Reconnecting...");
                Console.WriteLine("Reconectando...");
                
                return Task.CompletedTask;
            };

            _hubConnection.Reconnected += async newConnectionId =>
            {
                Console.WriteLine("Reconnected successfully. New connection ID: " + newConnectionId);
                await _hubConnection.SendAsync("Login", Configurations.JwtToken, "ChatBot");
            };
        }
    }
}
