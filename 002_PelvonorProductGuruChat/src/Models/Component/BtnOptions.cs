/*
 * Describes a button: label text, icon, and an async click handler.
 */
namespace Pelvonor.Product.Guru.Chat.Models.Component
{
    public class BtnOptions
    {
        public string? Text { get; set; }
        public string? Icon { get; set; }
        public Func<Task>? Handler { get; set; }
    }
}
