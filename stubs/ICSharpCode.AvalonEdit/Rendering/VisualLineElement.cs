// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a piece of a shown line drawn one way.
namespace ICSharpCode.AvalonEdit.Rendering
{
    public class VisualLineElement
    {
        public VisualLineElement(int relativeTextOffset, int documentLength, VisualLineElementTextRunProperties textRunProperties)
        {
            RelativeTextOffset = relativeTextOffset;
            DocumentLength = documentLength;
            TextRunProperties = textRunProperties;
        }

        /// <summary>Where the piece starts, from the start of its line.</summary>
        public int RelativeTextOffset { get; }

        public int DocumentLength { get; }

        public VisualLineElementTextRunProperties TextRunProperties { get; }
    }
}
