/*
 * Provides three integration operations by delegating to injected services: it returns an uploaded
 * file's bytes, reports whether an upload has finished processing, and answers a prompt through a
 * contact bot. The methods share no state and need no call order; the queue service is the only
 * dependency the class builds itself.
 */
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using Pelvonor.Product.Guru.Domain;

namespace Pelvonor.Product.Guru.Application.Integrations;

public class IntegrationsServices: IIntegrationServices
{
    private readonly IFileUploadServices _fileUploadServices;
    private readonly IQueueService _queueService;
    private readonly IPromptServices _promptServices;
    private readonly ICosmosDbService<ContactBot> _contactBotRepository;
    private readonly IConfiguration _configuration;

    public IntegrationsServices(IFileUploadServices fileUploadServices,
        IConfiguration configuration, IPromptServices promptServices, ICosmosDbService<ContactBot> contactBotRepository)
    {
        _fileUploadServices = fileUploadServices;
        _configuration = configuration;
        _promptServices = promptServices;
        _contactBotRepository = contactBotRepository;
        // The queue service is constructed here from the "Storage:Default" configuration section
        // instead of coming through the constructor parameters.
        _queueService = new QueueService(configuration, "Storage:Default");
    }

    public async Task<byte[]> GetOcrFile(Guid uploadedDocumentId)
    {
        // Only the byte content is returned; the file record in the first tuple element is
        // discarded.
        var (fileUpload, data) = await _fileUploadServices.GetFile(uploadedDocumentId, true);
        return data;
    }

    public async Task<bool> FileUploadedFinished(Guid fileUploadId)
    {
        var file = await _fileUploadServices.GetById(fileUploadId);
        // A missing record yields false instead of throwing; an existing file counts as finished
        // only when its status is Processed and it is no longer indexing.
        return file != null && file.Status == (int)FileStatus.Processed && !file.Indexing;
    }

    public async Task<string> AnswerPromptWithoutRestriction(Guid botId, string prompt)
    {
        var bot = await _contactBotRepository.FirstOrDefaultAsync(x => x.Id == botId);

        // The bot lookup above may return null, and that value is passed on unchanged together
        // with the request built here.
        var promptRequest = new Domain.APIModels.Requests.PromptRequest()
        {
            Prompt = prompt,
            Playground = true,
            ContactBotId = botId
        };

        // Streaming and client delivery are both switched off, so the complete answer comes back
        // as a single string.
        var response = await _promptServices.AnswerPromptWithoutRestriction(promptRequest, bot, streamResponse: false, sendToClient: false);

        return response;
    }
}
