using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>
    /// Shows a tracepoint message as it would print now: the text as written, each "{expression}" in it replaced (in bold) by
    /// what the kind of tracepoint can tell of its value at this break.
    /// </summary>
    public abstract class TracepointPreviewGeneratorBase
    {
        private static readonly Regex Expression = new Regex(@"\{([^{}]*)\}");

        public RichText GetPreviewText(string message)
        {
            var fragments = new List<RichTextFragment>();
            message = message ?? string.Empty;
            int textStart = 0;
            foreach (Match match in Expression.Matches(message))
            {
                fragments.Add(new RichTextFragment(message.Substring(textStart, match.Index - textStart)));
                fragments.Add(new RichTextFragment(GetExpressionPreview(match.Groups[1].Value.Trim()), FontWeights.Bold));
                textStart = match.Index + match.Length;
            }
            fragments.Add(new RichTextFragment(message.Substring(textStart)));
            return new RichText(fragments.ToArray());
        }

        /// <returns>What the message would print for the expression.</returns>
        protected abstract string GetExpressionPreview(string expression);
    }
}
