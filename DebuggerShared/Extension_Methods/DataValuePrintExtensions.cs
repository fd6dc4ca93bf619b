using System;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Extension_Methods
{
    public static class DataValuePrintExtensions
    {
        /// <summary>The type that decides which members, stars and custom expressions a value shows: its own type where
        /// the code knows it, else the type it is declared as.</summary>
        public static ITypeSymbol GetDeterminingType(this IDataValue value) => value.GetConcreteType() ?? value.GetDeclaredType();

        /// <summary>The value's text as the watch window shows it; on one line where asked (copied rows are one line each).</summary>
        public static string PrettyPrint(this IDataValue value, bool singleLine)
        {
            string text;
            if (value is DebugValue debugValue)
                text = debugValue.DebuggerValueString;
            else if (value is BlankDataValue)
                text = value.DisplayName;
            else if (value.IsNull)
                text = "null";
            else if (value.PrimitiveValue != null)
                text = value.PrimitiveValue is string s ? "\"" + s + "\"" : Convert.ToString(value.PrimitiveValue, System.Globalization.CultureInfo.InvariantCulture);
            else
                text = "{" + value.ConcreteTypeReference + "}";

            text = text ?? string.Empty;
            return singleLine ? text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ') : text;
        }
    }
}
