using Pelvonor.Product.Guru.Infrastructure.ExcelManager;

namespace Pelvonor.Product.Guru.Domain
{
    public class ChatMsgFeedbackModel
    {
        [Excel(ColumnNames = "Tenant Name")]
        public string TenantName { get; set; }
        [Excel(ColumnNames = "Bot Name")]
        public string BotName { get; set; }
        [Excel(ColumnNames = "User Email")]
        public string UserEmail { get; set; }
        [Excel(ColumnNames = "Prompt")]
        public string Prompt { get; set; }
        [Excel(ColumnNames = "Bot")]
        public string Bot { get; set; }
        [Excel(ColumnNames = "Created Data")]
        public string CreatedData { get; set; }
        [Excel(ColumnNames = "Positive Comment")]
        public string PositiveComment { get; set; }
        [Excel(ColumnNames = "Comment")]
        public string Comment { get; set; }
    }
}
