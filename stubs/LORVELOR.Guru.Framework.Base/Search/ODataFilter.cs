// Replaces the maker's framework (LORVELOR.Guru.Framework.Base), which cannot be had: evaluates the OData $filter subset the application writes.
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search
{
    /// <summary>
    /// Supports: comparisons (eq, ne, gt, ge, lt, le) between fields and literals ('text' with '' escapes, numbers,
    /// true, false, null), and, or, not, parentheses, field paths (a/b), and collection lambdas
    /// Field/any(), Field/any(t: …), Field/all(t: …). Fields are read by reflection (exact name first, then ignoring case).
    /// </summary>
    internal static class ODataFilter
    {
        private sealed class Scope
        {
            public object Document;
            public Dictionary<string, object> Variables = new();
        }

        public static Func<object, bool> Compile(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return _ => true;
            var parser = new Parser(Tokenize(filter));
            var body = parser.ParseOr();
            // Function calls that Azure AI Search accepts, such as search.in(...) or
            // search.ismatch(...), are not parsed in this stub: the function name is read as a
            // field path, and the '(' after it stops parsing with a FormatException.
            if (!parser.AtEnd) throw new FormatException($"Unexpected '{parser.Peek}' in filter: {filter}");
            return doc => body(new Scope { Document = doc });
        }

        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                // Because ':' always becomes its own token, an unquoted date-time literal such as
                // 2020-01-01T00:00:00Z is split apart here and the filter throws a
                // FormatException, whereas Azure accepts that literal.
                if ("()/:,".IndexOf(c) >= 0) { tokens.Add(c.ToString()); i++; continue; }
                if (c == '\'')
                {
                    var sb = new System.Text.StringBuilder("'");
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '\'' && i + 1 < text.Length && text[i + 1] == '\'') { sb.Append('\''); i += 2; }
                        else if (text[i] == '\'') { i++; break; }
                        else sb.Append(text[i++]);
                    }
                    tokens.Add(sb.ToString());
                    continue;
                }
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && "()/:,'".IndexOf(text[i]) < 0) i++;
                tokens.Add(text.Substring(start, i - start));
            }
            return tokens;
        }

        private sealed class Parser
        {
            private readonly List<string> _tokens;
            private int _pos;
            public Parser(List<string> tokens) { _tokens = tokens; }
            public bool AtEnd => _pos >= _tokens.Count;
            public string Peek => AtEnd ? null : _tokens[_pos];
            private bool IsKeyword(string word) => !AtEnd && string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase) && !Peek.StartsWith("'");
            private string Next() => AtEnd ? throw new FormatException("Unexpected end of filter.") : _tokens[_pos++];
            private void Expect(string token) { if (Next() != token) throw new FormatException($"Expected '{token}' in filter."); }

            public Func<Scope, bool> ParseOr()
            {
                var left = ParseAnd();
                while (IsKeyword("or")) { _pos++; var l = left; var r = ParseAnd(); left = s => l(s) || r(s); }
                return left;
            }

            private Func<Scope, bool> ParseAnd()
            {
                var left = ParseUnary();
                while (IsKeyword("and")) { _pos++; var l = left; var r = ParseUnary(); left = s => l(s) && r(s); }
                return left;
            }

            private Func<Scope, bool> ParseUnary()
            {
                if (IsKeyword("not")) { _pos++; var inner = ParseUnary(); return s => !inner(s); }
                if (Peek == "(") { _pos++; var inner = ParseOr(); Expect(")"); return inner; }
                var left = ParseOperand();
                foreach (var op in new[] { "eq", "ne", "gt", "ge", "lt", "le" })
                {
                    if (!IsKeyword(op)) continue;
                    _pos++;
                    var right = ParseOperand();
                    return s => Compare(op, left(s), right(s));
                }
                return s => left(s) is true;
            }

            private Func<Scope, object> ParseOperand()
            {
                var token = Next();
                if (token.StartsWith("'")) { var text = token.Substring(1); return _ => text; }
                switch (token.ToLowerInvariant())
                {
                    case "true": return _ => true;
                    case "false": return _ => false;
                    case "null": return _ => null;
                }
                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return _ => number;

                var path = new List<string> { token };
                while (Peek == "/")
                {
                    _pos++;
                    var segment = Next();
                    if ((segment == "any" || segment == "all") && Peek == "(")
                        return ParseLambda(path.ToArray(), segment == "any");
                    path.Add(segment);
                }
                var segments = path.ToArray();
                return s => Resolve(s, segments);
            }

            private Func<Scope, object> ParseLambda(string[] collectionPath, bool any)
            {
                Expect("(");
                if (Peek == ")") { _pos++; return s => Items(Resolve(s, collectionPath)).Any(); }
                var variable = Next();
                Expect(":");
                var body = ParseOr();
                Expect(")");
                return s =>
                {
                    var items = Items(Resolve(s, collectionPath));
                    Func<object, bool> test = item =>
                    {
                        var inner = new Scope { Document = s.Document, Variables = new Dictionary<string, object>(s.Variables) { [variable] = item } };
                        return body(inner);
                    };
                    return any ? items.Any(test) : items.All(test);
                };
            }
        }

        private static IEnumerable<object> Items(object value) =>
            value is IEnumerable list and not string ? list.Cast<object>() : Enumerable.Empty<object>();

        private static object Resolve(Scope scope, string[] path)
        {
            int start = 0;
            object current = scope.Document;
            if (scope.Variables.TryGetValue(path[0], out var bound)) { current = bound; start = 1; }
            for (int i = start; i < path.Length && current != null; i++)
                current = ReadProperty(current, path[i]);
            return current;
        }

        internal static object ReadProperty(object target, string name)
        {
            var props = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // A name that matches no property gives null here, and letter case is ignored as a
            // fallback, whereas Azure treats field names as case-sensitive and rejects an unknown
            // field.
            var prop = props.FirstOrDefault(p => p.Name == name)
                ?? props.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return prop?.GetValue(target);
        }

        private static bool Compare(string op, object left, object right)
        {
            int? result;
            // Values of different types, such as a number field against a quoted string, are
            // compared here by the ordinal order of their text, whereas Azure rejects such a
            // filter as a type mismatch.
            if (left == null || right == null) result = left == null && right == null ? 0 : null;
            else if (left is bool lb && right is bool rb) result = lb.CompareTo(rb);
            else if (IsNumber(left) && IsNumber(right)) result = Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
            else result = string.CompareOrdinal(Text(left), Text(right));

            return op switch
            {
                "eq" => result == 0,
                "ne" => result != 0,
                "gt" => result > 0,
                "ge" => result >= 0,
                "lt" => result < 0,
                "le" => result <= 0,
                _ => false,
            };
        }

        private static bool IsNumber(object value) => value is byte or short or int or long or float or double or decimal;

        private static string Text(object value) => value switch
        {
            DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
    }
}
