// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a line of a document, without its line break.
namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        /// <summary>Counted from 1.</summary>
        public int LineNumber { get; }

        public int Offset { get; }

        public int Length { get; }

        public int EndOffset => Offset + Length;
    }
}
