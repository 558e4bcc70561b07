using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Pelvonor.Product.Guru.Api.Security;
using Pelvonor.Product.Guru.Application;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Domain.APIModels;
using Pelvonor.Product.Guru.Domain.APIModels.Requests;

namespace Pelvonor.Product.Guru.Api.Controllers
{
    /// <summary>A bot's knowledge files. Uploads are read and indexed by the "guru-onchatuploadfile" consumer.</summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class KnowledgeBaseController : ControllerBase
    {
        private readonly IFileUploadServices _fileUploadServices;
        private readonly IFileUploadChunkServices _fileUploadChunkServices;
        private readonly IBotServices _botServices;

        public KnowledgeBaseController(IFileUploadServices fileUploadServices, IFileUploadChunkServices fileUploadChunkServices, IBotServices botServices)
        {
            _fileUploadServices = fileUploadServices;
            _fileUploadChunkServices = fileUploadChunkServices;
            _botServices = botServices;
        }

        [Authorize(Roles = "Create Bots,Update Bots")]
        [HttpDelete("deletebase")]
        public async Task<IActionResult> DeleteBase(Guid id) => Ok(new { Success = await _fileUploadServices.Delete(id) });

        /// <summary>The answer always has "File".</summary>
        [HttpGet("downloadbase")]
        public async Task<IActionResult> DownloadBase(Guid id, bool metadata = false)
        {
            var file = await _fileUploadServices.GetFile(id, metadata);
            // File is "" when the lookup returns null or the file has no bytes.
            return Ok(new { File = file?.Item2 == null ? "" : Convert.ToBase64String(file.Item2) });
        }

        [HttpGet("getbases")]
        public async Task<IActionResult> GetBases(Guid contactBotId, int take = 0, bool includeDeleted = false) => Ok(new
        {
            Bases = take > 0 ? await _fileUploadServices.Get(contactBotId, take) : await _fileUploadServices.Get(contactBotId, includeDeleted)
        });

        [HttpGet("get")]
        public async Task<IActionResult> Get(Guid fileUploadId)
        {
            var file = await _fileUploadServices.GetById(fileUploadId);
            return file == null ? NotFound() : Ok(new { Data = file });
        }

        [HttpGet("getByExternalId")]
        public async Task<IActionResult> GetByExternalId(Guid externalId)
        {
            var file = await _fileUploadServices.GetByExternalId(externalId);
            return file == null ? NotFound() : Ok(new { Data = file });
        }

        [Authorize(Roles = CallerClaims.SuperAdmin)]
        [HttpGet("getAllFiles")]
        public async Task<IActionResult> GetAllFiles() => Ok(new { Data = await _fileUploadServices.GetAllFiles() });

        /// <summary>tableState: the Newtonsoft JSON of a TablePaginationState.</summary>
        [HttpGet("getPaginated")]
        public async Task<IActionResult> GetPaginated(string tableState)
        {
            // tableState is required, because Newtonsoft throws on a null string.
            var page = await _fileUploadServices.Get(JsonConvert.DeserializeObject<TablePaginationState>(tableState));
            return Ok(new { Data = page.Item2, Count = page.Item1 });
        }

        [Authorize(Roles = "Create Bots,Update Bots")]
        [HttpGet("PublishBase")]
        public async Task<IActionResult> PublishBase(Guid id, bool publish)
        {
            await _fileUploadServices.UpdatePublish(id, publish);
            return Ok(new { Success = true });
        }

        [Authorize(Roles = "Create Bots,Update Bots")]
        [HttpPost("update")]
        public async Task<IActionResult> Update(FileUpload file) => Ok(new { Data = await _fileUploadServices.Update(file) });

        /// <summary>Sets a file's data descriptor (integration).</summary>
        [Authorize(Roles = "Create Bots,Update Bots")]
        [HttpPost("dataDescriptor")]
        public async Task<IActionResult> DataDescriptor(FileUploadedDataDescriptorRequest request)
        {
            var file = await _fileUploadServices.GetById(request.FileUploadedId);
            if (file == null)
                return NotFound();

            // Only DataDescriptor changes; all other fields come from the stored file.
            file.DataDescriptor = request.DataDescriptor;
            return Ok(new { Data = await _fileUploadServices.Update(file) });
        }

        /// <summary>MB still free for the bot (its TotalSizeLimitDocuments less what its files take); Validation: the bot has a limit.</summary>
        [HttpGet("GetTotalDocumentsSize")]
        public async Task<IActionResult> GetTotalDocumentsSize(Guid contactBotId)
        {
            var bot = await _botServices.GetById(contactBotId);
            if (bot == null)
                return NotFound();

            var used = await _fileUploadServices.GetTotalDocumentsSize(contactBotId);
            // For example, a limit of 100 with 30 in use gives AvailableSpace 70. A limit of 0
            // gives Validation false and a negative AvailableSpace as soon as any file exists.
            return Ok(new { AvailableSpace = bot.TotalSizeLimitDocuments - used, Validation = bot.TotalSizeLimitDocuments > 0 });
        }

        [Authorize(Roles = "Create Bots,Update Bots")]
        [HttpPost("uploadfile")]
        public async Task<IActionResult> UploadFile(FileUploadRequest request)
        {
            // An unknown bot answers 404 and nothing is created.
            if (!await FillFromCaller(request.FileUpload))
                return NotFound();

            return Ok(new { FileUpload = await _fileUploadServices.Create(request.FileUpload, request.Content) });
        }

        /// <summary>One request per chunk, in order; the final one joins the chunks into the file and uploads it.</summary>
        [Authorize(Roles = "Create Bots,Update Bots")]
        [HttpPost("uploadFileChunks")]
        public async Task<IActionResult> UploadFileChunks(FileUploadChunkRequest request)
        {
            // Every chunk is stored before anything else, the final one included, so ProcessUnion
            // below can see it.
            await _fileUploadChunkServices.Create(new FileUploadChunk
            {
                FileIdentifier = request.FileIdentifier,
                ContactBotId = request.ContactBotId,
                Author = User.Email(),
                FileName = request.FileName,
                Size = request.Size,
                Extension = request.Extension,
                SanitizeData = request.SanitizeData,
                ChunkNumber = request.ChunkNumber,
                TotalChunks = request.TotalChunks,
                IsFinalChunk = request.IsFinalChunk,
                InitPage = request.InitPage,
                LastPage = request.LastPage,
                ReadAllDocument = request.ReadAllDocument
            }, request.ChunkData);
            // Chunks before the final one are stored without checking that the bot exists.
            if (!request.IsFinalChunk)
                return Ok(new { Success = true });

            var file = new FileUpload
            {
                FileName = request.FileName,
                Size = request.Size,
                Extension = request.Extension,
                ContactBotId = request.ContactBotId,
                SanitizeData = request.SanitizeData,
                InitPage = request.InitPage,
                LastPage = request.LastPage,
                ReadAllDocument = request.ReadAllDocument
            };
            // The bot is checked only at the final chunk; when it is missing, the chunks already
            // stored stay.
            if (!await FillFromCaller(file))
                return NotFound();

            // Item2 holds the joined bytes. They are turned back into base64 because Create takes
            // content the same way "uploadfile" does.
            var joined = await _fileUploadChunkServices.ProcessUnion(request.FileIdentifier);
            var created = await _fileUploadServices.Create(file, Convert.ToBase64String(joined.Item2));
            // Chunks are deleted only after Create returns; if Create throws, they remain.
            await _fileUploadChunkServices.DeleteChunks(request.FileIdentifier);
            return Ok(new { FileUpload = created });
        }

        /// <summary>Tenant, country and account code from the caller's token; the bot's name; the caller as author.</summary>
        private async Task<bool> FillFromCaller(FileUpload file)
        {
            var bot = await _botServices.GetById(file.ContactBotId);
            if (bot == null)
                return false;

            // The tenant comes from the caller's token, not from the bot.
            file.TenantId = User.TenantId();
            file.Country = User.FindFirst(CallerClaims.Country)?.Value;
            file.AccountCode = User.FindFirst(CallerClaims.AccountCode)?.Value;
            file.ContactBotName = bot.Name;
            file.Author = User.Email();
            return true;
        }
    }
}
