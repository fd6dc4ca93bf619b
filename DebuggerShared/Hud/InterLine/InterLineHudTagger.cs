using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>
    /// The inter-line adornment tags of one text view: the editor asks it for the tags of the lines it lays out and
    /// draws each tag's adornment above its line.
    /// </summary>
    public class InterLineHudTagger : ITagger<InterLineAdornmentTag>
    {
        private readonly ITextView _textView;
        private readonly Dictionary<VisualizationTarget, Tuple<ITrackingSpan, InterLineAdornmentTag>> _tags =
            new Dictionary<VisualizationTarget, Tuple<ITrackingSpan, InterLineAdornmentTag>>();

        public InterLineHudTagger(ITextView textView)
        {
            _textView = textView;
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public IEnumerable<ITagSpan<InterLineAdornmentTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
            {
                yield break;
            }
            ITextSnapshot snapshot = spans[0].Snapshot;
            foreach (Tuple<ITrackingSpan, InterLineAdornmentTag> tag in _tags.Values.ToList())
            {
                SnapshotSpan span = tag.Item1.GetSpan(snapshot);
                if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(span.Start.GetContainingLine().ExtentIncludingLineBreak)))
                {
                    yield return new TagSpan<InterLineAdornmentTag>(span, tag.Item2);
                }
            }
        }

        public void Add(VisualizationTarget target, SnapshotSpan span, InterLineAdornmentTag tag)
        {
            _tags[target] = Tuple.Create(span.Snapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeExclusive), tag);
            RaiseTagsChanged(span);
        }

        public void Remove(VisualizationTarget target)
        {
            Tuple<ITrackingSpan, InterLineAdornmentTag> tag;
            if (_tags.TryGetValue(target, out tag))
            {
                _tags.Remove(target);
                RaiseTagsChanged(tag.Item1.GetSpan(_textView.TextSnapshot));
            }
        }

        public void Clear()
        {
            foreach (VisualizationTarget target in _tags.Keys.ToList())
            {
                Remove(target);
            }
        }

        private void RaiseTagsChanged(SnapshotSpan span)
        {
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(span.Start.GetContainingLine().ExtentIncludingLineBreak));
        }
    }
}
