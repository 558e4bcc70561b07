namespace Pelvonor.Product.Guru.Infrastructure.ExcelManager
{
    /// <summary>Names the Excel column a property is read from or written to.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelAttribute : Attribute
    {
        /// <summary>
        /// Header text exactly as it appears in the sheet, spaces included.
        /// </summary>
        public string ColumnName { get; set; }
    }
}
