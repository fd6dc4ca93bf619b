using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>What every menu item builder shares: making a header from a format and its arguments.</summary>
    public abstract class MenuItemBuilder
    {
        private static readonly Regex Placeholder = new Regex(@"\{(\d+)\}");

        /// <summary>
        /// Makes a header of <paramref name="format"/> with its placeholders filled by <paramref name="args"/>. The
        /// arguments are shown in bold unless <paramref name="boldArguments"/> is false; their underscores are doubled
        /// so that they show as typed (a single underscore marks the access key of a menu item).
        /// </summary>
        public static RichText MakeHeader(string format, bool boldArguments = true, params object[] args)
        {
            var fragments = new List<RichTextFragment>();
            int textStart = 0;
            foreach (Match match in Placeholder.Matches(format))
            {
                if (match.Index > textStart)
                {
                    fragments.Add(new RichTextFragment(format.Substring(textStart, match.Index - textStart)));
                }
                string argument = EscapeAccessKeys(args[int.Parse(match.Groups[1].Value)]?.ToString() ?? string.Empty);
                fragments.Add(boldArguments ? Bold(argument) : new RichTextFragment(argument));
                textStart = match.Index + match.Length;
            }
            if (textStart < format.Length)
            {
                fragments.Add(new RichTextFragment(format.Substring(textStart)));
            }
            return new RichText(fragments.ToArray());
        }

        // Apart, so that making a plain header touches no WPF type.
        private static RichTextFragment Bold(string text) => new RichTextFragment(text, FontWeights.Bold);

        private static string EscapeAccessKeys(string text) => text.Replace("_", "__");
    }
}
