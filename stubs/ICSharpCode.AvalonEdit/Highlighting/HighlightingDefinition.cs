// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a definition that keeps its named colours.
using System.Collections.Generic;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    internal sealed class HighlightingDefinition : IHighlightingDefinition
    {
        private readonly List<HighlightingColor> _colors;

        public HighlightingDefinition(string name, IEnumerable<HighlightingColor> colors)
        {
            Name = name;
            _colors = colors.ToList();
        }

        public string Name { get; }

        public IEnumerable<HighlightingColor> NamedHighlightingColors => _colors;

        public HighlightingColor GetNamedColor(string name) => _colors.FirstOrDefault(c => c.Name == name);
    }
}
