// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a segment given by its start and end offsets.
namespace ICSharpCode.AvalonEdit.Document
{
    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        public int Offset => StartOffset;

        public int Length => EndOffset - StartOffset;
    }
}
