// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): changes how the elements of a shown line look.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public interface IVisualLineTransformer
    {
        void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements);
    }
}
