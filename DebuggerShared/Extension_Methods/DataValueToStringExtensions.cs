using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Extension_Methods
{
    public static class DataValueToStringExtensions
    {
        /// <returns>
        /// A C# string literal of what the value's ToString() gives, as the debugger shows it: the text in the braces of an
        /// object's value ("{Shop.Order}": "Shop.Order"), else the value as it is shown.
        /// </returns>
        public static string GetToString(this IDataValue value)
        {
            string shown = (value as DebugValue)?.DebuggerValueString ?? value.PrimitiveValue?.ToString() ?? string.Empty;
            if (shown.Length >= 2 && shown[0] == '{' && shown[shown.Length - 1] == '}')
            {
                shown = shown.Substring(1, shown.Length - 2);
            }
            return SymbolDisplay.FormatLiteral(shown, quote: true);
        }
    }
}
