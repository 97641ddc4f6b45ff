// Part of the System.Management stand-in (see ManagementObjectSearcher.cs): the WQL the code
// writes, SELECT */properties FROM class [WHERE ...] with =, !=, <>, <, >, NULL, IS [NOT] NULL,
// [NOT] LIKE with % and _ (a backslash in the pattern is itself, as in WQL), NOT, AND, OR and
// parentheses. Strings compare ignoring case, as WMI does.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal class WqlQuery
    {
        private readonly List<string> _tokens;
        private int _next;
        private List<string> _selected;
        private Func<Dictionary<string, object>, bool> _where = p => true;

        public string ClassName { get; private set; }

        private WqlQuery(List<string> tokens)
        {
            _tokens = tokens;
        }

        public static WqlQuery Parse(string text)
        {
            WqlQuery query = new WqlQuery(Tokenize(text));
            query.Expect("SELECT");
            if (query.Accept("*") == false)
            {
                query._selected = new List<string> { query.Take() };
                while (query.Accept(","))
                    query._selected.Add(query.Take());
            }
            query.Expect("FROM");
            query.ClassName = query.Take();
            if (query.Accept("WHERE"))
                query._where = query.ParseOr();
            if (query._next != query._tokens.Count)
                throw new ManagementException("Invalid query: " + text);
            return query;
        }

        public bool Matches(Dictionary<string, object> properties)
        {
            return _where(properties);
        }

        /// <summary>The properties the query selects; all of them for SELECT *.</summary>
        public Dictionary<string, object> Select(Dictionary<string, object> properties)
        {
            if (_selected == null)
                return properties;
            Dictionary<string, object> selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in _selected)
            {
                object value;
                // A selected property that the instance lacks is given as null here, while WMI
                // rejects a query selecting a property its class lacks as invalid.
                properties.TryGetValue(name, out value);
                selected[name] = value;
            }
            return selected;
        }

        private Func<Dictionary<string, object>, bool> ParseOr()
        {
            Func<Dictionary<string, object>, bool> left = ParseAnd();
            while (Accept("OR"))
            {
                Func<Dictionary<string, object>, bool> l = left, right = ParseAnd();
                left = p => l(p) || right(p);
            }
            return left;
        }

        private Func<Dictionary<string, object>, bool> ParseAnd()
        {
            Func<Dictionary<string, object>, bool> left = ParseNot();
            while (Accept("AND"))
            {
                Func<Dictionary<string, object>, bool> l = left, right = ParseNot();
                left = p => l(p) && right(p);
            }
            return left;
        }

        private Func<Dictionary<string, object>, bool> ParseNot()
        {
            if (Accept("NOT"))
            {
                Func<Dictionary<string, object>, bool> inner = ParseNot();
                return p => !inner(p);
            }
            if (Accept("("))
            {
                Func<Dictionary<string, object>, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            return ParseCondition();
        }

        private Func<Dictionary<string, object>, bool> ParseCondition()
        {
            string name = Take();
            if (Accept("IS"))
            {
                bool negated = Accept("NOT");
                Expect("NULL");
                return p => (Value(p, name) == null) != negated;
            }
            bool not = Accept("NOT");
            if (Accept("LIKE"))
            {
                Regex pattern = LikePattern(Literal(Take()));
                return p => Value(p, name) != null && pattern.IsMatch(Value(p, name).ToString()) != not;
            }
            if (not)
                throw new ManagementException("Invalid query: NOT " + name);
            string op = Take();
            string operand = Take();
            if (operand.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                if (op == "=")
                    return p => Value(p, name) == null;
                if (op == "!=" || op == "<>")
                    return p => Value(p, name) != null;
                throw new ManagementException("Invalid query: " + op + " NULL");
            }
            string literal = Literal(operand);
            return p =>
            {
                object value = Value(p, name);
                if (value == null)
                    return false;
                int order = Compare(value, literal);
                switch (op)
                {
                    case "=": return order == 0;
                    case "!=":
                    case "<>": return order != 0;
                    case "<": return order < 0;
                    case ">": return order > 0;
                    case "<=": return order <= 0;
                    case ">=": return order >= 0;
                    default: throw new ManagementException("Invalid operator: " + op);
                }
            };
        }

        private static object Value(Dictionary<string, object> properties, string name)
        {
            object value;
            // A property missing from the instance reads as NULL, so comparisons and LIKE on it
            // are false and IS NULL is true; WMI instead rejects a query whose WHERE names a
            // property the class lacks.
            return properties.TryGetValue(name, out value) ? value : null;
        }

        private static int Compare(object value, string literal)
        {
            decimal number, other;
            if (!(value is string) && !(value is Array)
                && decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out number)
                && decimal.TryParse(literal, NumberStyles.Any, CultureInfo.InvariantCulture, out other))
                return number.CompareTo(other);
            return string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), literal, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A quoted WQL string without its quotes and escapes; a number as it stands.</summary>
        private static string Literal(string token)
        {
            if (token.Length == 0 || (token[0] != '\'' && token[0] != '"'))
                return token;
            StringBuilder text = new StringBuilder();
            for (int i = 1; i < token.Length - 1; i++)
            {
                if (token[i] == '\\' && i + 1 < token.Length - 1)
                    i++;
                text.Append(token[i]);
            }
            return text.ToString();
        }

        private static Regex LikePattern(string like)
        {
            StringBuilder pattern = new StringBuilder("^");
            for (int i = 0; i < like.Length; i++)
            {
                // Only % and _ are wildcards here, and [ and ] match themselves, whereas WQL LIKE
                // reads [abc], [a-f] and [^a-f] as character sets.
                if (like[i] == '%')
                    pattern.Append(".*");
                else if (like[i] == '_')
                    pattern.Append('.');
                else
                    pattern.Append(Regex.Escape(like[i].ToString()));
            }
            return new Regex(pattern.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static List<string> Tokenize(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '\'' || c == '"')
                {
                    int start = i++;
                    while (i < text.Length && text[i] != c)
                        i += text[i] == '\\' ? 2 : 1;
                    tokens.Add(text.Substring(start, Math.Min(i + 1, text.Length) - start));
                    i++;
                }
                else if ("!<>=".IndexOf(c) >= 0)
                {
                    int start = i++;
                    if (i < text.Length && (text[i] == '=' || (c == '<' && text[i] == '>')))
                        i++;
                    tokens.Add(text.Substring(start, i - start));
                }
                else if ("(),*".IndexOf(c) >= 0)
                    tokens.Add(text[i++].ToString());
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "'\"!<>=(),*".IndexOf(text[i]) < 0)
                        i++;
                    tokens.Add(text.Substring(start, i - start));
                }
            }
            return tokens;
        }

        private string Take()
        {
            if (_next >= _tokens.Count)
                throw new ManagementException("Invalid query: it ends too soon.");
            return _tokens[_next++];
        }

        private bool Accept(string keyword)
        {
            if (_next < _tokens.Count && string.Equals(_tokens[_next], keyword, StringComparison.OrdinalIgnoreCase))
            {
                _next++;
                return true;
            }
            return false;
        }

        private void Expect(string keyword)
        {
            if (!Accept(keyword))
                throw new ManagementException("Invalid query: " + keyword + " expected.");
        }
    }
}
