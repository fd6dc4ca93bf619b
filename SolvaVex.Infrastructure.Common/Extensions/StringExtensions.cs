namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The text with HTML's special characters written as entities, to show it inside HTML.</summary>
        public static string EscapeHtml(this string text)
        {
            return System.Net.WebUtility.HtmlEncode(text);
        }

        /// <summary>The last <paramref name="length"/> characters of the text (all of it when it is shorter).</summary>
        public static string Right(this string text, int length)
        {
            return text.Length <= length ? text : text.Substring(text.Length - length);
        }

        public static string WrapWithQuotationMarks(this string text)
        {
            return "\"" + text + "\"";
        }

        public static string SurroundWithQuotes(this string text)
        {
            return text.WrapWithQuotationMarks();
        }

        /// <summary>Cuts the text to at most <paramref name="maxLength"/> characters, ending a cut text with "...".</summary>
        public static string TrimIfNeeded(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }
            return text.Substring(0, maxLength - 3) + "...";
        }

        /// <summary>Whether the text holds <paramref name="value"/>, telling upper from lower case only when <paramref name="caseSensitive"/>.</summary>
        public static bool Contains(this string text, string value, bool caseSensitive)
        {
            return text.IndexOf(value, caseSensitive ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
