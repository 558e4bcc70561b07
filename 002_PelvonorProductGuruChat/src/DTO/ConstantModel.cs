/*
 * Supplies fixed option lists for select inputs by name; only "country" is defined, pairing
 * two-letter codes with country names.
 */
namespace Pelvonor.Product.Guru.Chat.DTO
{
    public static class ConstantModel
    {
        private static readonly Dictionary<string, List<SelectItem>> Lists = new()
        {
            ["country"] = new List<SelectItem>
            {
                new() { Value = "mx", Text = "Mexico" },
                new() { Value = "us", Text = "United States" },
                new() { Value = "ca", Text = "Canada" },
                new() { Value = "br", Text = "Brazil" },
                new() { Value = "ar", Text = "Argentina" },
                new() { Value = "co", Text = "Colombia" },
                new() { Value = "cl", Text = "Chile" },
                new() { Value = "es", Text = "Spain" }
            }
        };

        public static IEnumerable<SelectItem> List(string name)
        {
            // An unknown name gives an empty sequence rather than null; the lookup is
            // case-sensitive, so "Country" finds nothing.
            return Lists.TryGetValue(name, out var items) ? items : Enumerable.Empty<SelectItem>();
        }
    }
}
