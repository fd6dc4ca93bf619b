// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the rectangles a segment covers in a text view.
using System;
using System.Collections.Generic;
using System.Windows;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public static class BackgroundGeometryBuilder
    {
        public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment)
        {
            foreach (var line in textView.VisualLines)
            {
                var documentLine = line.FirstDocumentLine;
                int start = Math.Max(segment.Offset, documentLine.Offset);
                int end = Math.Min(segment.EndOffset, documentLine.EndOffset);
                if (start > end || (start == end && segment.Length > 0 && documentLine.Length > 0))
                {
                    continue;
                }
                double x = (start - documentLine.Offset) * textView.WideSpaceWidth - textView.ScrollOffset.X;
                double y = (documentLine.LineNumber - 1) * textView.DefaultLineHeight - textView.ScrollOffset.Y;
                yield return new Rect(x, y, (end - start) * textView.WideSpaceWidth, textView.DefaultLineHeight);
            }
        }
    }
}
