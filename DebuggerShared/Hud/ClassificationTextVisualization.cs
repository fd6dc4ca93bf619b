using System;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// Draws the text of each target in a format of its own (bold, struck through, a background …) in every open editor
    /// of the target's file: the text is tagged with the visualization's classification type, whose format is set in
    /// the view's classification format map on top of the others. It is also the editor's tagger provider for that
    /// classification: each subclass is exported as an <see cref="IViewTaggerProvider"/> of <see cref="ClassificationTag"/>s.
    /// </summary>
    public abstract class ClassificationTextVisualization : EditorHudVisualization, IViewTaggerProvider
    {
        private readonly IClassificationTypeRegistryService _classificationRegistry;
        private readonly IClassificationFormatMapService _formatMapService;
        private readonly string _classificationTypeName;
        private readonly Func<TextFormattingRunProperties, TextFormattingRunProperties> _format;

        protected ClassificationTextVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry,
            IClassificationFormatMapService formatMapService, string classificationTypeName, Func<TextFormattingRunProperties, TextFormattingRunProperties> format)
            : base(openTextViewCollection)
        {
            _classificationRegistry = classificationRegistry;
            _formatMapService = formatMapService;
            _classificationTypeName = classificationTypeName;
            _format = format;
        }

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            if (buffer != textView.TextBuffer)
            {
                return null;
            }
            return GetTagger(textView) as ITagger<T>;
        }

        /// <summary>The part of the snapshot drawn for <paramref name="target"/>: its span.</summary>
        protected virtual SnapshotSpan GetSnapshotSpan(ITextSnapshot snapshot, VisualizationTarget target)
        {
            int start = Math.Min(target.Span.Start, snapshot.Length);
            return new SnapshotSpan(snapshot, start, Math.Min(target.Span.End, snapshot.Length) - start);
        }

        protected override void Show(IWpfTextView view, VisualizationTarget target)
        {
            GetTagger(view).Add(target, GetSnapshotSpan(view.TextSnapshot, target));
        }

        protected override void Hide(IWpfTextView view, VisualizationTarget target)
        {
            GetTagger(view).Remove(target);
        }

        protected override void Forget(VisualizationTarget target)
        {
        }

        private HudClassificationTagger GetTagger(ITextView textView)
        {
            return textView.Properties.GetOrCreateSingletonProperty(GetType(), () =>
                new HudClassificationTagger(textView.TextBuffer, new ClassificationTag(GetFormattedClassificationType(textView))));
        }

        /// <summary>The visualization's classification type (made the first time), formatted in the view's format map.</summary>
        private IClassificationType GetFormattedClassificationType(ITextView textView)
        {
            IClassificationType type = _classificationRegistry.GetClassificationType(_classificationTypeName)
                                       ?? _classificationRegistry.CreateClassificationType(_classificationTypeName, Enumerable.Empty<IClassificationType>());
            IClassificationFormatMap formatMap = _formatMapService.GetClassificationFormatMap(textView);
            TextFormattingRunProperties properties = _format(formatMap.GetTextProperties(type));
            if (formatMap.CurrentPriorityOrder.Contains(type))
            {
                formatMap.SetTextProperties(type, properties);
            }
            else
            {
                formatMap.AddExplicitTextProperties(type, properties);
            }
            return type;
        }
    }
}
