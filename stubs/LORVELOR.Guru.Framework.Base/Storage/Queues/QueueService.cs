// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: storage queues as in-process message hand-over.
using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues
{
    public interface IQueueService
    {
        void Send(string message, string queueName);
    }

    /// <summary>
    /// A message sent by any instance in the process goes to the consumer registered for that exact queue name
    /// (the application's names already carry the configuration["Slot"] suffix). The consumer runs in the background;
    /// its exceptions are written to Console.Error. Messages sent before a consumer registers wait and are delivered on registration.
    /// </summary>
    public class QueueService : IQueueService
    {
        private static readonly object Gate = new();
        private static readonly Dictionary<string, Func<string, Task>> Consumers = new();
        private static readonly Dictionary<string, List<string>> Pending = new();

        /// <summary>
        /// Both arguments are ignored; messages live only in this process, unlike Azure Storage
        /// queues, which keep them in the storage account.
        /// </summary>
        public QueueService(IConfiguration configuration, string sectionName = "Storage:Default") { }

        /// <summary>Registers (or replaces) the consumer of a queue and delivers the messages waiting for it.</summary>
        public static void RegisterConsumer(string queueName, Func<string, Task> consumer)
        {
            List<string> waiting;
            lock (Gate)
            {
                Consumers[queueName] = consumer;
                Pending.Remove(queueName, out waiting);
            }
            foreach (var message in waiting ?? new List<string>()) Deliver(queueName, consumer, message);
        }

        public void Send(string message, string queueName)
        {
            Func<string, Task> consumer;
            lock (Gate)
            {
                if (!Consumers.TryGetValue(queueName, out consumer))
                {
                    if (!Pending.TryGetValue(queueName, out var list)) Pending[queueName] = list = new List<string>();
                    list.Add(message);
                    return;
                }
            }
            Deliver(queueName, consumer, message);
        }

        private static void Deliver(string queueName, Func<string, Task> consumer, string message) =>
            Task.Run(async () =>
            {
                try { await consumer(message); }
                catch (Exception ex) { Console.Error.WriteLine($"Queue '{queueName}' consumer failed: {ex}"); }
            });
    }
}
