namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class TextExtensions
    {
        public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);

        /// <summary>The text on one line: its line breaks taken out.</summary>
        public static string RemoveNewLines(this string text)
        {
            return text.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
    }
}
