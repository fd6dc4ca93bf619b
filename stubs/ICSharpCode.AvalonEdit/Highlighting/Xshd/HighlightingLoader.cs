// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): reads an .xshd syntax definition, its name and
// its named colours (<Color name="…" foreground="…"/>).
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            string name = null;
            var colors = new List<HighlightingColor>();
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (reader.LocalName == "SyntaxDefinition")
                {
                    name = reader.GetAttribute("name");
                }
                else if (reader.LocalName == "Color" && reader.GetAttribute("name") != null)
                {
                    var foreground = reader.GetAttribute("foreground");
                    colors.Add(new HighlightingColor
                    {
                        Name = reader.GetAttribute("name"),
                        Foreground = foreground == null ? null : new SolidBrush((Color)ColorConverter.ConvertFromString(foreground))
                    });
                }
            }
            return new HighlightingDefinition(name, colors);
        }

        private sealed class SolidBrush : HighlightingBrush
        {
            private readonly SolidColorBrush _brush;

            public SolidBrush(Color color)
            {
                _brush = new SolidColorBrush(color);
                _brush.Freeze();
            }

            public override Brush GetBrush(ITextRunConstructionContext context) => _brush;
        }
    }
}
