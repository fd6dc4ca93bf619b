// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a line transformer that colours parts of each
// document line (ColorizeLine) by changing the elements between two document offsets (ChangeLinePart).
using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public abstract class DocumentColorizingTransformer : IVisualLineTransformer
    {
        private IList<VisualLineElement> _elements;
        private int _lineOffset;

        protected ITextRunConstructionContext CurrentContext { get; private set; }

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
            CurrentContext = context;
            _elements = elements;
            try
            {
                var line = context.VisualLine.FirstDocumentLine;
                _lineOffset = line.Offset;
                ColorizeLine(line);
            }
            finally
            {
                CurrentContext = null;
                _elements = null;
            }
        }

        protected abstract void ColorizeLine(DocumentLine line);

        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            int start = startOffset - _lineOffset;
            int end = endOffset - _lineOffset;
            SplitAt(start);
            SplitAt(end);
            foreach (var element in _elements)
            {
                if (element.RelativeTextOffset >= start && element.RelativeTextOffset + element.DocumentLength <= end && element.DocumentLength > 0)
                {
                    action(element);
                }
            }
        }

        private void SplitAt(int relativeOffset)
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                var element = _elements[i];
                int elementEnd = element.RelativeTextOffset + element.DocumentLength;
                if (relativeOffset > element.RelativeTextOffset && relativeOffset < elementEnd)
                {
                    _elements[i] = new VisualLineElement(element.RelativeTextOffset, relativeOffset - element.RelativeTextOffset, element.TextRunProperties.Clone());
                    _elements.Insert(i + 1, new VisualLineElement(relativeOffset, elementEnd - relativeOffset, element.TextRunProperties.Clone()));
                    return;
                }
            }
        }
    }
}
