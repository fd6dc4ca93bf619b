using System.Collections.Generic;
using System.Linq;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>A menu item's header: text in fragments of their own colour or weight.</summary>
    public class RichText
    {
        public RichText(params RichTextFragment[] fragments)
        {
            Fragments = fragments;
        }

        public IReadOnlyList<RichTextFragment> Fragments { get; }

        public static implicit operator RichText(string text) => new RichText(new RichTextFragment(text));

        public override string ToString() => string.Concat(Fragments.Select(f => f.Text));
    }
}
