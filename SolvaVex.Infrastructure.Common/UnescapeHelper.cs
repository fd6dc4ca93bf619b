using System.Globalization;
using System.Text;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>Turns the escapes of a C# literal as the debugger shows it (\n, \t, \", \\, \u0041 …) back into the characters.</summary>
    public static class UnescapeHelper
    {
        public static string Unescape(string text)
        {
            if (text == null || text.IndexOf('\\') < 0)
            {
                return text;
            }
            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i == text.Length - 1)
                {
                    result.Append(text[i]);
                    continue;
                }
                var escaped = text[++i];
                switch (escaped)
                {
                    case 'n': result.Append('\n'); break;
                    case 'r': result.Append('\r'); break;
                    case 't': result.Append('\t'); break;
                    case '0': result.Append('\0'); break;
                    case 'a': result.Append('\a'); break;
                    case 'b': result.Append('\b'); break;
                    case 'f': result.Append('\f'); break;
                    case 'v': result.Append('\v'); break;
                    case 'u' when i + 4 < text.Length && int.TryParse(text.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code):
                        result.Append((char)code);
                        i += 4;
                        break;
                    default:
                        // \" \' \\ and any escape the debugger does not use stand for the character itself
                        result.Append(escaped);
                        break;
                }
            }
            return result.ToString();
        }
    }
}
