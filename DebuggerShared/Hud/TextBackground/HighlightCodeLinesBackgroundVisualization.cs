using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.TextBackground
{
    /// <summary>Puts a background behind the lines of code of each target (the statement the values are shown for).</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HighlightCodeLinesBackgroundVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public HighlightCodeLinesBackgroundVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.HighlightCodeLinesBackgroundVisualization", p => p.SetBackground(Color.FromRgb(0xFF, 0xF4, 0xB0)).SetBackgroundOpacity(0.5))
        {
        }

        /// <summary>The target's lines, from the first one's start to the last one's end.</summary>
        protected override SnapshotSpan GetSnapshotSpan(ITextSnapshot snapshot, VisualizationTarget target)
        {
            SnapshotSpan span = base.GetSnapshotSpan(snapshot, target);
            return new SnapshotSpan(span.Start.GetContainingLine().Start, span.End.GetContainingLine().End);
        }
    }
}
