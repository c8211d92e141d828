// Stand-in for the MOSS 2007 search SQL syntax (FullTextSqlQuery.QueryText), for the shapes the
// code builds over the People scope:
//   SELECT col, ... FROM [portal..]scope() [WHERE cond] [ORDER BY col [ASC|DESC], ...]
//   cond: ( cond ), NOT cond, cond AND cond, cond OR cond (AND binds closer),
//         col = | <> | != | < | > | <= | >= 'literal', col LIKE 'pattern' (% and _),
//         col IS [NOT] NULL, CONTAINS(col | DEFAULTPROPERTIES, '"text"' with * wildcards)
// Column names may be double-quoted; "SCOPE" is 'People' on every row; strings compare
// ignoring case; an empty literal also matches a missing value.
namespace Microsoft.Office.Server.Search.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    internal sealed class FullTextSqlParser
    {
        private readonly List<string> tokens;
        private int position;

        internal readonly List<string> Columns = new List<string>();
        internal readonly List<KeyValuePair<string, bool>> OrderBy = new List<KeyValuePair<string, bool>>();
        internal Func<XElement, bool> Where = p => true;

        internal FullTextSqlParser(string queryText)
        {
            if (String.IsNullOrEmpty(queryText)) throw new InvalidOperationException("The query text is empty.");
            tokens = Tokenize(queryText);
            Parse();
        }

        private static readonly Regex tokenPattern = new Regex(
            @"\s*(?:(?<t>'(?:[^']|'')*')|(?<t>""[^""]*"")|(?<t><>|!=|<=|>=|[=<>(),*])|(?<t>[A-Za-z_][A-Za-z0-9_.\-]*)|(?<t>\d+))",
            RegexOptions.Compiled);

        private static List<string> Tokenize(string text)
        {
            List<string> list = new List<string>();
            int at = 0;
            while (at < text.Length)
            {
                if (Char.IsWhiteSpace(text[at])) { at++; continue; }
                Match m = tokenPattern.Match(text, at);
                if (!m.Success || m.Index != at) throw new InvalidOperationException("Search query syntax error at: " + text.Substring(at));
                list.Add(m.Groups["t"].Value);
                at = m.Index + m.Length;
            }
            return list;
        }

        private string Peek { get { return position < tokens.Count ? tokens[position] : null; } }

        private bool Is(string word)
        {
            return Peek != null && Peek.Equals(word, StringComparison.OrdinalIgnoreCase);
        }

        private string Next()
        {
            if (position >= tokens.Count) throw new InvalidOperationException("Search query syntax error: unexpected end.");
            return tokens[position++];
        }

        private void Expect(string word)
        {
            string t = Next();
            if (!t.Equals(word, StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("Search query syntax error: '" + word + "' expected, '" + t + "' found.");
        }

        private static string Column(string token)
        {
            if (token.StartsWith("\"")) return token.Trim('"');
            if (!Char.IsLetter(token[0]) && token[0] != '_') throw new InvalidOperationException("Search query syntax error: column expected, '" + token + "' found.");
            return token;
        }

        private static string Literal(string token)
        {
            if (token.StartsWith("'")) return token.Substring(1, token.Length - 2).Replace("''", "'");
            if (Char.IsDigit(token[0])) return token;
            throw new InvalidOperationException("Search query syntax error: literal expected, '" + token + "' found.");
        }

        private void Parse()
        {
            Expect("SELECT");
            do { Columns.Add(Column(Next())); } while (Is(",") && Next() != null);
            Expect("FROM");
            string source = Next();
            if (!source.Equals("scope", StringComparison.OrdinalIgnoreCase) && !source.Equals("portal..scope", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Search query syntax error: unknown source '" + source + "'.");
            }
            Expect("(");
            Expect(")");
            if (Is("WHERE"))
            {
                Next();
                Where = ParseOr();
            }
            if (Is("ORDER"))
            {
                Next();
                Expect("BY");
                do
                {
                    string column = Column(Next());
                    bool descending = false;
                    if (Is("ASC")) Next();
                    else if (Is("DESC")) { Next(); descending = true; }
                    OrderBy.Add(new KeyValuePair<string, bool>(column, descending));
                } while (Is(",") && Next() != null);
            }
            if (Peek != null) throw new InvalidOperationException("Search query syntax error near '" + Peek + "'.");
        }

        private Func<XElement, bool> ParseOr()
        {
            Func<XElement, bool> left = ParseAnd();
            while (Is("OR"))
            {
                Next();
                Func<XElement, bool> a = left, b = ParseAnd();
                left = p => a(p) || b(p);
            }
            return left;
        }

        private Func<XElement, bool> ParseAnd()
        {
            Func<XElement, bool> left = ParsePrimary();
            while (Is("AND"))
            {
                Next();
                Func<XElement, bool> a = left, b = ParsePrimary();
                left = p => a(p) && b(p);
            }
            return left;
        }

        private Func<XElement, bool> ParsePrimary()
        {
            if (Is("("))
            {
                Next();
                Func<XElement, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (Is("NOT"))
            {
                Next();
                Func<XElement, bool> inner = ParsePrimary();
                return p => !inner(p);
            }
            if (Is("CONTAINS"))
            {
                Next();
                Expect("(");
                string column = Column(Next());
                Expect(",");
                Regex pattern = ContainsPattern(Literal(Next()));
                Expect(")");
                if (column.Equals("DEFAULTPROPERTIES", StringComparison.OrdinalIgnoreCase))
                {
                    return p => PeopleIndex.ManagedPropertyNames.Any(n => Matches(PeopleIndex.Value(p, n), v => pattern.IsMatch(v)));
                }
                return p => Matches(PeopleIndex.Value(p, column), v => pattern.IsMatch(v));
            }

            string name = Column(Next());
            if (Is("IS"))
            {
                Next();
                bool not = false;
                if (Is("NOT")) { Next(); not = true; }
                Expect("NULL");
                return p => String.IsNullOrEmpty(PeopleIndex.Text(PeopleIndex.Value(p, name))) != not;
            }
            if (Is("LIKE"))
            {
                Next();
                string like = Literal(Next());
                Regex pattern = new Regex("^" + Regex.Escape(like).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return p => Matches(PeopleIndex.Value(p, name), v => pattern.IsMatch(v));
            }

            string op = Next();
            string literal = Literal(Next());
            Func<int, bool> test;
            switch (op)
            {
                case "=": test = c => c == 0; break;
                case "<>":
                case "!=": return p => !Matches(PeopleIndex.Value(p, name), v => Compare(v, literal) == 0);
                case "<": test = c => c < 0; break;
                case ">": test = c => c > 0; break;
                case "<=": test = c => c <= 0; break;
                case ">=": test = c => c >= 0; break;
                default: throw new InvalidOperationException("Search query syntax error: operator expected, '" + op + "' found.");
            }
            return p => Matches(PeopleIndex.Value(p, name), v => test(Compare(v, literal)));
        }

        /// <summary>True when the value (or one of a multi-value) passes; a missing value counts as ''.</summary>
        private static bool Matches(object value, Func<string, bool> test)
        {
            string[] many = value as string[];
            if (many != null) return many.Any(test);
            return test((string)value ?? "");
        }

        private static int Compare(string value, string literal)
        {
            // SharePoint search compares a column by its managed property's data type, so dates
            // compare as dates. Here a value compares as a number only when both sides parse as
            // one; otherwise it compares as text ignoring case, so "10" < "9" holds for
            // non-numeric neighbours.
            double a, b;
            if (Double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out a)
                && Double.TryParse(literal, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out b))
            {
                return a.CompareTo(b);
            }
            return String.Compare(value, literal, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>'"te*xt"' or 'word': the words, * matching any characters; a word without * matches a whole word.</summary>
        private static Regex ContainsPattern(string text)
        {
            // SharePoint's CONTAINS also accepts several quoted terms joined by AND, OR or NEAR
            // inside the string, and allows * only at the end of a term for prefix matching, with
            // word breaking and stemming. Here the whole trimmed string is one pattern, any *
            // inside it matches any run of characters, and a term without a leading or trailing *
            // must meet word boundaries at that end.
            string term = text.Trim().Trim('"').Trim();
            StringBuilder pattern = new StringBuilder();
            pattern.Append(term.StartsWith("*") ? "" : @"(?<![\w])");
            pattern.Append(Regex.Escape(term.Trim('*')).Replace(@"\*", ".*"));
            pattern.Append(term.EndsWith("*") ? "" : @"(?![\w])");
            return new Regex(pattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
