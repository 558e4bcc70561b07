/*
 * Connects each queue the application sends to with the handler for its messages. Register, called
 * once at startup, hands QueueService one callback per queue. Each callback opens its own scope
 * and passes the raw message string to a handler. Most handlers parse the message as a GUID; the
 * prompt-analysis handler reads it as JSON instead.
 */
using System.Text.Json;
using Azure.Search.Documents;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Microsoft.AspNetCore.SignalR.Client;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Application.Layouts;
using Pelvonor.Product.Guru.Application.OCRServices;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Api.Workers
{
    /// <summary>One consumer per queue the application sends to (name + setting "Slot"); each message gets its own scope.</summary>
    public static class QueueConsumers
    {
        public static void Register(WebApplication app)
        {
            // An uploaded file and a file whose publish state changes both get the same full
            // reprocessing with forceReindex.
            Consume(app, "guru-onchatuploadfile", (services, fileId) =>
                services.GetRequiredService<IOcrProcessDocuments>().ProcessDocument(Guid.Parse(fileId), forceReindex: true));
            Consume(app, "guru-onchangefilepublish", (services, fileId) =>
                services.GetRequiredService<IOcrProcessDocuments>().ProcessDocument(Guid.Parse(fileId), forceReindex: true));
            Consume(app, "guru-ondeletefile", RemoveFromIndex);
            Consume(app, "guru-ondocumentbuild", BuildDocument);
            Consume(app, "guru-onlayout-upload", (services, layoutId) =>
                services.GetRequiredService<IProcessLayoutServices>().Process(Guid.Parse(layoutId)));
            Consume(app, "guru-prompt-analysis", (services, promptData) =>
                services.GetRequiredService<IPromptDataServices>().ProcessData(JsonSerializer.Deserialize<PromptData>(promptData)));
        }

        /// <summary>
        /// The Slot setting is appended to the queue name. For example, guru-ondeletefile with Slot
        /// "-dev" listens on guru-ondeletefile-dev, and with no Slot the bare name is used.
        /// </summary>
        private static void Consume(WebApplication app, string queue, Func<IServiceProvider, string, Task> consumer) =>
            QueueService.RegisterConsumer(queue + app.Configuration["Slot"], async message =>
            {
                // There is one scope per message, disposed when the handler's task completes, so
                // scoped services never outlive a message.
                await using var scope = app.Services.CreateAsyncScope();
                await consumer(scope.ServiceProvider, message);
            });

        /// <summary>The file's passages leave the index, as OcrProcessDocuments.IndexContent removes them before it re-indexes.</summary>
        private static async Task RemoveFromIndex(IServiceProvider services, string fileId)
        {
            var index = services.GetRequiredService<ISearchService<DataIndex>>();
            // Guid.Parse throws on a message that is not a GUID before any search runs. The "*"
            // query with a FileId filter returns that file's passages.
            var passages = await index.SearchAsync("*", new SearchOptions { Filter = $"FileId eq '{Guid.Parse(fileId)}'" });
            if (passages.Any())
                await index.DeleteDocument("Id", passages.Select(x => x.Document.Id.ToString()).ToList());
        }

        /// <summary>Builds the document, then tells the open pages (hub "DocumentBuilt") so the Documents list reloads.</summary>
        private static async Task BuildDocument(IServiceProvider services, string documentId)
        {
            await services.GetRequiredService<IBuiltDocumentServices>().BuiltDocument(Guid.Parse(documentId));
            var hub = services.GetRequiredService<HubConnection>();
            // The shared connection is started only from Disconnected. In any other state,
            // SendAsync is called on it directly.
            if (hub.State == HubConnectionState.Disconnected)
                await hub.StartAsync();
            await hub.SendAsync("DocumentBuilt", "id", documentId);
        }
    }
}
