/*
 * Shortens text for display.
 */
namespace Pelvonor.Product.Guru.Chat.Utils
{
    public static class WebUtils
    {
        public static string CutOnMax(string text, int max)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // A text of exactly max characters still gets "..." appended after all of its
                // characters.
                if (text.Length < max)
                    return text;

                return text.Substring(0, max) + "...";
            }

            return "";
        }
    }
}
