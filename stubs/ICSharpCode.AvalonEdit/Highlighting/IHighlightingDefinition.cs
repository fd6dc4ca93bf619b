// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a syntax highlighting definition, by its named colours.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }

        IEnumerable<HighlightingColor> NamedHighlightingColors { get; }

        HighlightingColor GetNamedColor(string name);
    }
}
