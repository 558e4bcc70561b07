using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;

namespace Pelvonor.Product.Guru.Domain
{
    public class ExcelDataDescriptor : CosmosDbBase
    {
        public Guid FileUploadId { get; set; }
        public Guid TenantId { get; set; }
        public Guid BotId { get; set; }
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned and must be checked before
        /// iterating. Columns below behaves the same way.
        /// </summary>
        public List<WorksSheetExtructure> Worksheets { get; set; }
        public bool Deleted { get; set; }
        public string Author { get; set; }
    }

    public class WorksSheetExtructure
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public List<ColumStructure> Columns { get; set; }
        public int NumberPosition { get; set; }
    }

    public class ColumStructure
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public string DataType { get; set; }
        public string UserDefinedDataType { get; set; }
        /// <summary>
        /// An unset ColumnIndex reads as 0, which cannot be told apart from a column that really
        /// sits at index 0.
        /// </summary>
        public int ColumnIndex { get; set; }
    }
}
