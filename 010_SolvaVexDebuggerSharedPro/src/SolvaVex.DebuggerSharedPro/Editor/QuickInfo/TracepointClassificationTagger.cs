using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.Editor.SyntaxHighlighting;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.Editor
{
    /// <summary>
    /// Classifies the expressions of a tracepoint message, each "{…}" scope with its braces, so the message editor shows
    /// what the debugger will evaluate. The scopes follow from the text alone; the editor asks again for the lines it changed.
    /// </summary>
    public class TracepointClassificationTagger : ITagger<ClassificationTag>
    {
        private readonly ClassificationTag _curlyBracesScopeTag;

        public TracepointClassificationTagger(IClassificationTypeRegistryService classificationTypeRegistryService)
        {
            _curlyBracesScopeTag = new ClassificationTag(
                classificationTypeRegistryService.GetClassificationType(TracepointTaggerFormats.CurlyBracesScopeFormatName));
        }

#pragma warning disable CS0067 // The tags change only with the text, which the editor tracks itself.
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;
#pragma warning restore CS0067

        public IEnumerable<ITagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
            {
                yield break;
            }

            ITextSnapshot snapshot = spans[0].Snapshot;
            string text = snapshot.GetText();
            int open = text.IndexOf('{');
            while (open >= 0)
            {
                int close = text.IndexOf('}', open + 1);
                if (close < 0)
                {
                    yield break;
                }

                var scope = new SnapshotSpan(snapshot, Span.FromBounds(open, close + 1));
                if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(scope)))
                {
                    yield return new TagSpan<ClassificationTag>(scope, _curlyBracesScopeTag);
                }
                open = text.IndexOf('{', close + 1);
            }
        }
    }
}
