namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class StringExtensions
    {
        public static string WrapWithQuotationMarks(this string text)
        {
            return "\"" + text + "\"";
        }

        public static string SurroundWithQuotes(this string text)
        {
            return text.WrapWithQuotationMarks();
        }
    }
}
