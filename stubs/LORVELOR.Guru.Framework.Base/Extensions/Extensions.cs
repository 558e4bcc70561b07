// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: the extension methods the application and the Chat call.
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace LORVELOR.Guru.Framework.Base.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Removes diacritics ("canción" → "cancion"); null stays null.</summary>
        public static string RemoveAccents(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder(text.Length);
            foreach (var c in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }

    public static class FrameworkExtensions
    {
        /// <summary>Deterministic Guid: the MD5 hash of the UTF-8 text (null counts as "").</summary>
        public static Guid ToGuid(this string text) => new(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")));

        /// <summary>Chunks of at most <paramref name="chunkSize"/> characters; each chunk starts <paramref name="overlap"/> characters before the previous one ends.</summary>
        public static IEnumerable<string> SplitTextByChunkSize(this string text, int chunkSize, int overlap)
        {
            if (string.IsNullOrEmpty(text) || chunkSize <= 0) yield break;
            int step = overlap > 0 && overlap < chunkSize ? chunkSize - overlap : chunkSize;
            for (int start = 0; start < text.Length; start += step)
            {
                yield return text.Substring(start, Math.Min(chunkSize, text.Length - start));
                if (start + chunkSize >= text.Length) yield break;
            }
        }

        /// <summary>Sets <paramref name="tokenCount"/> to the estimated tokens of the text (one token per 4 characters, rounded up) and tells whether it exceeds <paramref name="maxTokens"/>.</summary>
        public static bool ExceedsTokenLimit(this string text, int maxTokens, ref double tokenCount)
        {
            tokenCount = Math.Ceiling((text?.Length ?? 0) / 4.0);
            return tokenCount > maxTokens;
        }

        /// <summary>Accents removed, only letters, digits and single spaces kept, trimmed ("  Año  de venta!" → "Ano de venta").</summary>
        public static string NormalizeWords(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var kept = new string(text.RemoveAccents().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray());
            return Regex.Replace(kept, @"\s+", " ").Trim();
        }

        /// <summary>Copies from <paramref name="source"/> to <paramref name="target"/> the properties named by the selector (x => new { x.A, B = x.B } or x => x.A).</summary>
        public static void CopyProperties<T>(this T target, T source, Expression<Func<T, object>> selector)
        {
            var body = selector.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : selector.Body;
            var members = body switch
            {
                NewExpression created => created.Arguments.OfType<MemberExpression>().Select(m => m.Member.Name),
                MemberInitExpression init => init.Bindings.OfType<MemberAssignment>().Select(b => (b.Expression as MemberExpression)?.Member.Name),
                MemberExpression member => new[] { member.Member.Name },
                _ => throw new ArgumentException("The selector must name properties, e.g. x => new { x.Name }.")
            };
            foreach (var name in members.Where(n => n != null))
            {
                var prop = typeof(T).GetProperty(name);
                if (prop is { CanRead: true, CanWrite: true }) prop.SetValue(target, prop.GetValue(source));
            }
        }

        /// <summary>Removes characters not allowed in names and codes: &lt; &gt; " ' ` % ; \ { } [ ] | ^ ~ and control characters; null stays null.</summary>
        public static string RemoveNotAllowedChars(this string text) =>
            text == null ? null : new string(text.Where(c => !char.IsControl(c) && "<>\"'`%;\\{}[]|^~".IndexOf(c) < 0).ToArray()).Trim();

        public static bool HasProperty(this object obj, string name) =>
            obj != null && obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance) != null;

        /// <summary>Deep copy through JSON (Newtonsoft.Json).</summary>
        public static T Clone<T>(this T source) =>
            source == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, JsonFileStore.Settings), JsonFileStore.Settings);

        /// <summary>Removes white space, new lines and &lt;br&gt; tags at the start and the end.</summary>
        public static string TrimStartEndNewlinesAndBr(this string text) =>
            text == null ? null : Regex.Replace(text, @"^(\s|<br\s*/?>)+|(\s|<br\s*/?>)+$", "", RegexOptions.IgnoreCase);

        /// <summary>Replaces only the first occurrence (ordinal).</summary>
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search)) return text;
            int at = text.IndexOf(search, StringComparison.Ordinal);
            return at < 0 ? text : text.Substring(0, at) + replace + text.Substring(at + search.Length);
        }

        public static Task<string> ConvertFileToBase64(this byte[] content) =>
            Task.FromResult(content == null ? string.Empty : Convert.ToBase64String(content));

        /// <summary>Each word capitalised, the rest lower case, single spaces ("jOHN   smith" → "John Smith").</summary>
        public static string ToCamelCaseWithSpaces(this string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return text;
            return string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => char.ToUpper(w[0]) + w.Substring(1).ToLower()));
        }

        /// <summary>A new <typeparamref name="TTarget"/> with every same-named property copied; enums convert by name, other types through Convert.</summary>
        public static TTarget Cast<TSource, TTarget>(this TSource source) where TTarget : new()
        {
            var target = new TTarget();
            if (source == null) return target;
            foreach (var to in typeof(TTarget).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                var from = source.GetType().GetProperty(to.Name, BindingFlags.Public | BindingFlags.Instance);
                if (from == null || !from.CanRead) continue;
                var value = from.GetValue(source);
                var type = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
                try
                {
                    if (value == null || to.PropertyType.IsInstanceOfType(value)) to.SetValue(target, value);
                    else if (type.IsEnum) { if (Enum.TryParse(type, value.ToString(), true, out var e)) to.SetValue(target, e); }
                    else if (type == typeof(string)) to.SetValue(target, value.ToString());
                    else to.SetValue(target, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                }
                catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException) { }
            }
            return target;
        }

        /// <summary>The [Description] text, else the [Display(Description)] text, else the member name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description
                ?? field?.GetCustomAttribute<DisplayAttribute>()?.GetDescription()
                ?? value.ToString();
        }
    }
}
