using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>Shows an annotation above the line of each target, in every open editor of the target's file.</summary>
    public abstract class InterlineVisualization : EditorHudVisualization
    {
        private readonly InterlineAnnotationAdornmentFactory _adornmentFactory;
        private readonly InterLineHudTaggerProvider _taggerProvider;

        protected InterlineVisualization(OpenTextViewCollection openTextViewCollection, InterlineAnnotationAdornmentFactory adornmentFactory,
            InterLineHudTaggerProvider taggerProvider)
            : base(openTextViewCollection)
        {
            _adornmentFactory = adornmentFactory;
            _taggerProvider = taggerProvider;
        }

        protected override void Show(IWpfTextView view, VisualizationTarget target)
        {
            ITextSnapshot snapshot = view.TextSnapshot;
            var span = new SnapshotSpan(snapshot, System.Math.Min(target.Span.Start, snapshot.Length), 0);
            var tag = new InterLineAdornmentTag((t, v, position) => _adornmentFactory.CreateAdornment(target),
                true, view.LineHeight, HorizontalPositioningMode.TextRelative, 0);
            _taggerProvider.GetTagger(view).Add(target, span, tag);
        }

        protected override void Hide(IWpfTextView view, VisualizationTarget target)
        {
            _taggerProvider.GetTagger(view).Remove(target);
        }

        protected override void Forget(VisualizationTarget target)
        {
            _adornmentFactory.Release(target);
        }
    }
}
