using System;
using System.Globalization;
using System.Text;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.Infrastructure.Strings
{
    /// <summary>Writes a primitive value as the C# literal that stands for it (in a breakpoint's condition …).</summary>
    public static class DataValueToCodeLiteralConverter
    {
        /// <summary>The literal of a null or primitive value; false for any other value, which no literal stands for.</summary>
        public static bool TryConvertToText(IDataValue value, out string text)
        {
            text = null;
            if (value == null)
            {
                return false;
            }
            if (value.IsNull)
            {
                text = "null";
                return true;
            }
            if (!value.IsPrimitive)
            {
                return false;
            }
            text = ToLiteral(value.PrimitiveValue);
            return text != null;
        }

        private static string ToLiteral(object primitive)
        {
            switch (primitive)
            {
                case null:
                    return null;
                case bool b:
                    return b ? "true" : "false";
                case string s:
                    return "\"" + Escape(s, '"') + "\"";
                case char c:
                    return "'" + Escape(c.ToString(), '\'') + "'";
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture) + "F";
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture) + "D";
                case decimal m:
                    return m.ToString(CultureInfo.InvariantCulture) + "M";
                case long l:
                    return l.ToString(CultureInfo.InvariantCulture) + "L";
                case ulong ul:
                    return ul.ToString(CultureInfo.InvariantCulture) + "UL";
                case uint ui:
                    return ui.ToString(CultureInfo.InvariantCulture) + "U";
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                    return Convert.ToString(primitive, CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        private static string Escape(string text, char quote)
        {
            var builder = new StringBuilder();
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': builder.Append(@"\\"); break;
                    case '\n': builder.Append(@"\n"); break;
                    case '\r': builder.Append(@"\r"); break;
                    case '\t': builder.Append(@"\t"); break;
                    case '\0': builder.Append(@"\0"); break;
                    default:
                        if (c == quote)
                        {
                            builder.Append('\\');
                        }
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }
    }
}
