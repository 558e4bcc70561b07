using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Pelvonor.Product.Guru.Infrastructure
{
    public static class EnumManager
    {
        /// <summary>The [Display] name of an enum value, else its name.</summary>
        public static string GetDisplayName<T>(this T value) where T : Enum
        {
            var member = typeof(T).GetMember(value.ToString()).FirstOrDefault();
            return member?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
        }
    }
}
