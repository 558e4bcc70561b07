namespace Pelvonor.Product.Guru.Domain.Plugins.Compare
{
    public class CompareFileDetail
    {
        public Guid MessageId { get; set; }
        public Guid ContactBotId { get; set; }
        public string OldFileName { get; set; } // The name of the old file
        public string OldFileContent { get; set; }
        public string NewFileName { get; set; } // The name of the new file
        public string NewFileContent { get; set; }

    }
}
