/*
 * Builds and maintains a Cosmos DB description of an uploaded Excel file's worksheets and columns.
 * An upload is read as bytes and parsed into a sheet and column structure. That structure becomes
 * a descriptor with unique column names and upper-cased data types, which Create inserts or merges
 * into the record derived from upload, tenant and bot. HandleExcelDescriptorChange saves edited
 * worksheets and queues the upload id again when any column's data type changed. GetMetadataStr
 * renders a descriptor as text listing tables and columns.
 */
using Microsoft.Extensions.Configuration;
using System.ComponentModel.Design;
using System.Linq.Expressions;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues;
using LORVELOR.Guru.Framework.Base.Extensions;
using LORVELOR.Guru.Framework.Base.Office.Excel;
using Pelvonor.Product.Guru.Domain;
using Pelvonor.Product.Guru.Infrastructure;

namespace Pelvonor.Product.Guru.Application
{
    public class ExcelDataDescriptorServices : IExcelDataDescriptorServices
    {
        private readonly ICosmosDbService<ExcelDataDescriptor> _documentExcelStructureRepository;
        private readonly IFileUploadServices _fileUploadServices;
        private readonly IExcelServices _excelServices;
        private readonly IConfiguration _configuration;
        private readonly IQueueService _queueService;
        public ExcelDataDescriptorServices(ICosmosDbService<ExcelDataDescriptor> documentExcelStructureRepository,
            IFileUploadServices fileUploadServices,
            IExcelServices excelServices,
            IConfiguration configuration)
        {
            _documentExcelStructureRepository = documentExcelStructureRepository;
            _fileUploadServices = fileUploadServices;
            _excelServices = excelServices;
            _configuration = configuration;
            // The queue client is built here from configuration under the "Storage:Default" key
            // rather than being injected.
            _queueService = new QueueService(_configuration, "Storage:Default");
        }

        public async Task<ExcelDataDescriptor> Create(ExcelDataDescriptor dataDescriptor)
        {
            // The id comes from GenerateRecordGuid, so there is one descriptor record per upload,
            // tenant and bot, and its string form becomes the partition key.
            dataDescriptor.Id = GenerateRecordGuid(dataDescriptor);
            dataDescriptor.CreatedAt = DateTime.UtcNow;
            dataDescriptor.ChangedAt = DateTime.UtcNow;
            dataDescriptor.PartitionKey = dataDescriptor.Id.ToString();

            var dataStructureExists = await GetById(dataDescriptor.Id);
            // An existing record, even a soft-deleted one, is revived with the new worksheets and
            // file name and keeps its own CreatedAt; the timestamps set above only matter for a
            // fresh insert.
            if (dataStructureExists != null)
            {
                dataStructureExists.Deleted = false;
                dataStructureExists.Worksheets = dataDescriptor.Worksheets;
                dataStructureExists.FileName = dataDescriptor.FileName;
                return await Update(dataStructureExists);
            }

            return (await _documentExcelStructureRepository.CreateItemAsync(dataDescriptor)).Resource;
        }

        public async Task<ExcelDataDescriptor> Update(ExcelDataDescriptor dataDescriptor)
        {
            dataDescriptor.ChangedAt = DateTime.UtcNow;
            return await _documentExcelStructureRepository.UpsertItemAsync(dataDescriptor);
        }

        public async Task<ExcelDataDescriptor> GetById(Guid structureId)
        {
            return await _documentExcelStructureRepository.GetItemAsync(structureId, structureId.ToString());
        }

        public async Task<bool> Delete(Guid structureId)
        {
            try
            {
                var structure = await GetById(structureId);
                structure.Deleted = true;
                await Update(structure);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<ExcelDataDescriptor> GetByFileUploadId(Guid fileUploadId)
        {
            return await _documentExcelStructureRepository.FirstOrDefaultAsync(x => x.FileUploadId == fileUploadId && x.Deleted == false);
        }

        public async Task<ExcelDataDescriptor> ProcessExcelToDescriptor(Guid fileUploadId)
        {
            // The downloaded bytes are wrapped in a MemoryStream so the stream overload does the
            // parsing.
            var (fileUpload, blob) = await _fileUploadServices.GetFile(fileUploadId, false);
            return await ProcessExcelToDescriptor(new MemoryStream(blob), fileUpload);
        }

        public async Task<ExcelDataDescriptor> ProcessExcelToDescriptor(Stream blob, FileUpload fileUpload)
        {
            var excelStructure = _excelServices.GetExcelStructure(blob, 0);
            return await GenerateExcelDataDescriptor(excelStructure, fileUpload);
        }
        public async Task<ExcelDataDescriptor> GenerateExcelDataDescriptor(DocumentExcelStructure excelStructure, FileUpload fileUpload)
        {
            var excelDataDescriptor = new ExcelDataDescriptor()
            {
                FileName = fileUpload.FileName,
                FileUploadId = fileUpload.Id,
                BotId = fileUpload.ContactBotId,
                Author = fileUpload.Author,
                Worksheets = [],
            };

            foreach (var worksheet in excelStructure.Worksheets)
            {
                var _worksheet = new WorksSheetExtructure()
                {
                    Name = worksheet.Name,
                    Alias = worksheet.Alias,
                    NumberPosition = worksheet.NumberPosition,
                    Columns = []
                };
                // Counts occurrences of each normalized column name; it is declared inside the
                // worksheet loop, so counting restarts for each sheet.
                Dictionary<string, int> columnAlias = [];

                foreach (var column in worksheet.Columns)
                {
                    var _column = new ColumStructure();
                    var columnName = column.Name.NormalizeWords();
                    // Repeated names get their occurrence number as a suffix: three columns that
                    // all normalize to N become N, N_2 and N_3.
                    if (columnAlias.ContainsKey(columnName))
                    {
                        columnAlias[columnName]++;
                        _column.Name = $"{columnName}_{columnAlias[columnName]}";
                    }
                    else
                    {
                        columnAlias.Add(columnName, 1);
                        _column.Name = $"{columnName}";
                    }

                    // The alias starts equal to the unique name, and the data type is the column's
                    // original format trimmed and upper-cased, so " text " becomes "TEXT".
                    _column.Alias = _column.Name;
                    _column.DataType = column.OriginalFormat.Trim().ToUpper();
                    _column.ColumnIndex = column.ColumnIndex;
                    _worksheet.Columns.Add(_column);
                }

                excelDataDescriptor.Worksheets.Add(_worksheet);
            }

            // Saving goes through Create, so generating a descriptor again for the same upload
            // updates the existing record instead of adding another.
            return await Create(excelDataDescriptor);
        }

        public async Task<ExcelDataDescriptor> HandleExcelDescriptorChange(ExcelDataDescriptor dataDescriptorChanged)
        {
            var dataDescriptor= await GetById(dataDescriptorChanged.Id);

            // The comparison has to run before CopyProperties, because afterwards the stored
            // descriptor already holds the changed worksheets.
            var hasDataChanged = this.HasDataTypesChanged(dataDescriptor, dataDescriptorChanged);
            // The anonymous-type projection names only Worksheets as the property to take from the
            // changed descriptor.
            dataDescriptor.CopyProperties(dataDescriptorChanged,
                                        x => new
                                        {
                                            Worksheets = x.Worksheets,
                                        }
                                        );

            dataDescriptor = await Update(dataDescriptor);

            if (hasDataChanged)
            {
                // The upload id is sent with a queue name built from the fixed prefix plus the
                // configured Slot value, and only when a data type changed.
                _queueService.Send(dataDescriptor.FileUploadId.ToString(),
                    ("guru-onchatuploadfile" + _configuration["Slot"])
                    );
            }

            return dataDescriptor;
        }

        public string GetMetadataStr(ExcelDataDescriptor excelStructure)
        {
            var metadataStr = "";

            foreach (var Table in excelStructure.Worksheets)
            {
                // For a sheet aliased Sales with one column Total of type NUMBER and no
                // description, this yields "Table: [Sales]", then "Column: Total, Type:
                // NUMBER,<>", then a blank line.
                metadataStr += $"Table: [{Table.Alias}] \n";
                foreach (var column in Table.Columns)
                {
                    metadataStr += $"Column: {column.Alias}, Type: {column.DataType},<{column.Description}> \n";
                }
                metadataStr += "\n";
            }

            return metadataStr;

        }
        #region Private Methods

        private Guid GenerateRecordGuid(ExcelDataDescriptor dataDescriptor)
        {
            // The three ids are joined as strings without separators before ToGuid, using the
            // TenantId the descriptor holds when Create is called.
            return $"{dataDescriptor.FileUploadId.ToString()}{dataDescriptor.TenantId.ToString()}{dataDescriptor.BotId.ToString()}".ToGuid();
        }

        private bool HasDataTypesChanged(ExcelDataDescriptor original, ExcelDataDescriptor changed)
        {
            // A worksheet or column missing from the original compares against a null type, so a
            // new column with any non-null DataType counts as a change; columns that exist only in
            // the original are not checked.
            foreach (var worksheetChanged in changed.Worksheets)
            {
                var worksheetOrig = original.Worksheets.FirstOrDefault(x => x.Name == worksheetChanged.Name);
                foreach (var changedColumn in worksheetChanged.Columns)
                {
                    var originalColumn = worksheetOrig?.Columns.FirstOrDefault(x => x.Name == changedColumn.Name);
                    if (changedColumn.DataType != originalColumn?.DataType) return true;
                }
            }

            return false;
        }

        #endregion
    }
}
