/*
 * Pairs an option's stored value with the text shown for it.
 */
namespace Pelvonor.Product.Guru.Chat.DTO
{
    public class SelectItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
