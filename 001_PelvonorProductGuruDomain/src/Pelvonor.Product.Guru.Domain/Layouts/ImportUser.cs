/*
 * Row model for a user import spreadsheet. Each property carries an Excel attribute naming the
 * header text of its column. Every cell, including the permission columns, is held as a string.
 */
using Pelvonor.Product.Guru.Infrastructure.ExcelManager;

namespace Pelvonor.Product.Guru.Domain.Layouts
{
    public class ImportUser
    {
        [Excel(ColumnName = "User Name")]
        public string Name { get; set; }
        [Excel(ColumnName = "Email Address")]
        public string Email { get; set; }
        [Excel(ColumnName = "Bot Name")]
        public string BotName { get; set; }
        /// <summary>
        /// The permission columns from here to GuruVision are plain strings, so any meaning of
        /// their cell values is left to the code that reads them.
        /// </summary>
        [Excel(ColumnName = "Chat with bots")]
        public string ChatWithBots { get; set; }
        [Excel(ColumnName = "Create bots")]
        public string CreateBots { get; set; }
        [Excel(ColumnName = "Update bots")]
        public string UpdateBots { get; set; }
        [Excel(ColumnName = "Supplementary instructions")]
        public string SupplementaryInstructions { get; set; }
        [Excel(ColumnName = "List users")]
        public string ListUsers {  get; set; }
        [Excel(ColumnName = "Create users")]
        public string CreateUsers { get; set; }
        [Excel(ColumnName = "Build Documents")]
        public string BuildDocuments { get; set; }
        [Excel(ColumnName = "Save response")]
        public string SaveResponse { get; set; }
        [Excel(ColumnName = "Share response")]
        public string ShareResponse { get; set; }
        [Excel(ColumnName = "Guru vision")]
        public string GuruVision { get; set; }
    }
}
