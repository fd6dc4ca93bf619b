// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a stretch of a document's text.
namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }

        int EndOffset { get; }
    }
}
