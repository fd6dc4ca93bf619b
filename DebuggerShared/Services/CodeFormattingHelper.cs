using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DebuggerShared.Services
{
    public static class CodeFormattingHelper
    {
        /// <summary>
        /// The code on one line: its tokens as written, one space wherever whitespace, line breaks or comments stood
        /// between them (string literals keep their text).
        /// </summary>
        public static string GetWhitespaceNormalizedCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return code?.Trim();
            }

            var result = new StringBuilder();
            bool spaceBefore = false;
            foreach (var token in SyntaxFactory.ParseTokens(code))
            {
                if (token.IsKind(SyntaxKind.EndOfFileToken))
                {
                    break;
                }

                if (result.Length > 0 && (spaceBefore || token.HasLeadingTrivia))
                {
                    result.Append(' ');
                }

                result.Append(token.Text);
                spaceBefore = token.HasTrailingTrivia;
            }

            return result.ToString();
        }
    }
}
