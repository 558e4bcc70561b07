using Pelvonor.Product.Guru.Infrastructure.ExcelManager;

namespace Pelvonor.Product.Guru.Domain
{
    /// <summary>
    /// Row shape for the feedback export. Each property maps to the column named in its Excel
    /// attribute, and every value is a string, dates included.
    /// </summary>
    public class ChatMsgFeedbackModel
    {
        [Excel(ColumnName = "Tenant Name")]
        public string TenantName { get; set; }
        [Excel(ColumnName = "Bot Name")]
        public string BotName { get; set; }
        [Excel(ColumnName = "User Email")]
        public string UserEmail { get; set; }
        [Excel(ColumnName = "Prompt")]
        public string Prompt { get; set; }
        [Excel(ColumnName = "Bot")]
        public string Bot { get; set; }
        [Excel(ColumnName = "Created Data")]
        public string CreatedData { get; set; }
        [Excel(ColumnName = "Positive Comment")]
        public string PositiveComment { get; set; }
        [Excel(ColumnName = "Comment")]
        public string Comment { get; set; }
    }
}
