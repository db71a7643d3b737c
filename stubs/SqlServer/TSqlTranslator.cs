// Stand-in for Microsoft SQL Server: rewrites the T-SQL that the product sends into PostgreSQL.
// String literals are set aside first, so nothing inside them is touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSqlTranslator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase;

        public static string ToPostgres(string sql, Dictionary<string, string> catalog)
        {
            List<string> literals = new List<string>();
            string code = Regex.Replace(sql, "'(?:[^']|'')*'", m => Mask(literals, m.Value));
            code = Regex.Replace(code, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", Options);
            code = Regex.Replace(code, @"\[([^\]]*)\]", "\"$1\"");
            code = Regex.Replace(code, @"\b(DATEDIFF|DATEADD)\s*\(\s*(\w+)\s*,",
                m => m.Groups[1].Value + "(" + Mask(literals, "'" + m.Groups[2].Value.ToLowerInvariant() + "'") + ",", Options);
            code = QuoteNames(code, catalog);
            code = Declarations(code);
            code = Regex.Replace(code, @"\bEXEC(?:UTE)?\s+([\w.]+)((?:\s*,?\s*@\w+\s*=\s*[^\s,;]+)*)", Execute, Options);
            code = Functions(code);
            return Regex.Replace(code, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        private static string Mask(List<string> literals, string literal)
        {
            literals.Add(literal);
            return "\u0001" + (literals.Count - 1) + "\u0002";
        }

        /// <summary>
        /// Quotes each bare word that names a dbo table or column, as the catalog writes it, and each
        /// alias that the statement declares with AS, as it is declared: PostgreSQL would fold them to lower case.
        /// </summary>
        private static string QuoteNames(string code, Dictionary<string, string> catalog)
        {
            Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match alias in Regex.Matches(code, @"\bAS\s+([A-Za-z_]\w*)", Options))
            {
                aliases.TryAdd(alias.Groups[1].Value, alias.Groups[1].Value);
            }
            return Regex.Replace(code, @"(?<![@#""\w])[A-Za-z_]\w*\b(?!\s*\()", m =>
            {
                string name;
                return aliases.TryGetValue(m.Value, out name) || catalog.TryGetValue(m.Value.ToLowerInvariant(), out name) ? "\"" + name + "\"" : m.Value;
            });
        }

        /// <summary>
        /// DECLARE @v type = value: each @v becomes the value. DECLARE @t TABLE (...): a temporary table "@t".
        /// </summary>
        private static string Declarations(string code)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            code = Regex.Replace(code, @"\bDECLARE\s+@(\w+)\s+([A-Za-z]\w*(?:\s*\([\d\s,]*\))?)\s*=\s*(\u0001\d+\u0002|-?\d+)", m =>
            {
                variables[m.Groups[1].Value] = "(" + m.Groups[3].Value + ")::" + Type(m.Groups[2].Value);
                return "";
            }, Options);
            code = Regex.Replace(code, @"\bDECLARE\s+@(\w+)\s+TABLE\s*(\((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\))", m =>
            {
                string table = "\"@" + m.Groups[1].Value + "\"";
                variables[m.Groups[1].Value] = table;
                return "DROP TABLE IF EXISTS " + table + "; CREATE TEMP TABLE " + table + " " + m.Groups[2].Value + ";";
            }, Options);
            return Regex.Replace(code, @"(?<!"")@(\w+)\b", m => variables.TryGetValue(m.Groups[1].Value, out string value) ? value : m.Value);
        }

        /// <summary>
        /// EXECUTE proc @a = x, @b = y: the rows of the PostgreSQL function proc(a => x, b => y).
        /// </summary>
        private static string Execute(Match m)
        {
            IEnumerable<string> arguments = Regex.Matches(m.Groups[2].Value, @"@(\w+)\s*=\s*([^\s,;]+)")
                .Select(a => a.Groups[1].Value.ToLowerInvariant() + " => " + a.Groups[2].Value);
            return "SELECT * FROM " + m.Groups[1].Value + "(" + string.Join(", ", arguments) + ");";
        }

        /// <summary>
        /// DATEDIFF and DATEADD take their dates as timestamps; CONVERT becomes a cast, or to_char for style 112.
        /// </summary>
        private static string Functions(string code)
        {
            Match m = Regex.Match(code, @"\b(DATEDIFF|DATEADD|CONVERT)\s*\(", Options);
            if (!m.Success)
            {
                return code;
            }
            List<string> args = new List<string>();
            int depth = 0, start = m.Index + m.Length, i = start;
            for (; ; i++)
            {
                char c = code[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && depth-- == 0)
                {
                    break;
                }
                else if (c == ',' && depth == 0)
                {
                    args.Add(code.Substring(start, i - start));
                    start = i + 1;
                }
            }
            args.Add(code.Substring(start, i - start));
            args = args.Select(a => Functions(a).Trim()).ToList();
            string name = m.Groups[1].Value.ToUpperInvariant();
            string call;
            if (name == "CONVERT")
            {
                call = args.Count > 2 && args[2] == "112" ? "to_char(" + Timestamp(args[1]) + ", 'YYYYMMDD')" : "(" + args[1] + ")::" + Type(args[0]);
            }
            else
            {
                call = name + "(" + args[0] + ", " + (name == "DATEADD" ? args[1] : Timestamp(args[1])) + ", " + Timestamp(args[2]) + ")";
            }
            return code.Substring(0, m.Index) + call + Functions(code.Substring(i + 1));
        }

        private static string Timestamp(string value)
        {
            return "(" + value + ")::timestamp";
        }

        private static string Type(string type)
        {
            return Regex.Replace(Regex.Replace(type, @"\bNVARCHAR\b", "VARCHAR", Options), @"\bDATETIME\b", "timestamp", Options);
        }
    }
}
