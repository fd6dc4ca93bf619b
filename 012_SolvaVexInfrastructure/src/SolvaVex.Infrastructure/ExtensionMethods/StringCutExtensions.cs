using System;
using System.Linq;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    /// <summary>Cutting names apart: a method identifier's accessor suffix, generic arguments, namespace.</summary>
    public static class StringCutExtensions
    {
        /// <summary>The text without the first of <paramref name="postfixes"/> it ends with.</summary>
        public static string RemovePostfix(this string text, params string[] postfixes)
        {
            string postfix = postfixes.FirstOrDefault(p => text.EndsWith(p, StringComparison.Ordinal));
            return postfix == null ? text : text.Substring(0, text.Length - postfix.Length);
        }

        /// <summary>The text up to <paramref name="index"/>; the whole text where the index is negative (not found).</summary>
        public static string RemoveFromIndex(this string text, int index)
        {
            return index < 0 || index >= text.Length ? text : text.Substring(0, index);
        }

        /// <summary>What follows the last dot (the whole text where there is none).</summary>
        public static string GetLastStringAfterDot(this string text)
        {
            return text.Substring(text.LastIndexOf('.') + 1);
        }
    }
}
