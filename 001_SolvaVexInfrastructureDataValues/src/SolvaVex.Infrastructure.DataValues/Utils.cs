/*
 * Turns a string into a double-quoted C#-style literal by escaping each character.
 */
using System.Linq;
using System.Text;


namespace SolvaVex.Infrastructure.DataValues
{
    public class Utils
    {
        public static string ToLiteral(string s)
        {
            var literal = new StringBuilder();
            literal.Append('\"');
            // A null string throws here when enumerated.
            foreach (var c in s)
            {
                literal.Append(ToLiteral(c));
            }
            literal.Append('\"');
            return literal.ToString();
        }

        /// <summary>
        /// Only newline, carriage return, tab, both quote kinds and backslash are escaped; other
        /// characters, other control characters included, pass through, e.g. a tab between a and b
        /// gives a\tb.
        /// </summary>
        private static string ToLiteral(char c)
        {
            switch (c)
            {
                case '\n':
                    return "\\n";
                case '\r':
                    return "\\r";
                case '\t':
                    return "\\t";
                case '\'':
                    return "\\'";
                case '\"':
                    return "\\\"";
                case '\\':
                    return "\\\\";
                default:
                    return c.ToString();
            }
        }
    }
}
