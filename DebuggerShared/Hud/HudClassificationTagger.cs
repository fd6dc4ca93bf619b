using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// The classification tags a text visualization puts on one text view's text: the editor asks it for the tags of the
    /// text it lays out and draws the tagged text in the classification's format.
    /// </summary>
    public class HudClassificationTagger : ITagger<ClassificationTag>
    {
        private readonly ITextBuffer _buffer;
        private readonly ClassificationTag _tag;
        private readonly Dictionary<VisualizationTarget, ITrackingSpan> _spans = new Dictionary<VisualizationTarget, ITrackingSpan>();

        public HudClassificationTagger(ITextBuffer buffer, ClassificationTag tag)
        {
            _buffer = buffer;
            _tag = tag;
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public IEnumerable<ITagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
            {
                yield break;
            }
            ITextSnapshot snapshot = spans[0].Snapshot;
            foreach (ITrackingSpan trackingSpan in _spans.Values.ToList())
            {
                SnapshotSpan span = trackingSpan.GetSpan(snapshot);
                if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(span)))
                {
                    yield return new TagSpan<ClassificationTag>(span, _tag);
                }
            }
        }

        public void Add(VisualizationTarget target, SnapshotSpan span)
        {
            _spans[target] = span.Snapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeExclusive);
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(span));
        }

        public void Remove(VisualizationTarget target)
        {
            ITrackingSpan trackingSpan;
            if (_spans.TryGetValue(target, out trackingSpan))
            {
                _spans.Remove(target);
                TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(trackingSpan.GetSpan(_buffer.CurrentSnapshot)));
            }
        }
    }
}
