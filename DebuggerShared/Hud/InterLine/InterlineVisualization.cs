using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>Shows an annotation above the line of each target, in every open editor of the target's file.</summary>
    public abstract class InterlineVisualization : IHudVisualization
    {
        private readonly OpenTextViewCollection _openTextViewCollection;
        private readonly InterlineAnnotationAdornmentFactory _adornmentFactory;
        private readonly InterLineHudTaggerProvider _taggerProvider;
        private readonly HashSet<VisualizationTarget> _targets = new HashSet<VisualizationTarget>();

        protected InterlineVisualization(OpenTextViewCollection openTextViewCollection, InterlineAnnotationAdornmentFactory adornmentFactory,
            InterLineHudTaggerProvider taggerProvider)
        {
            _openTextViewCollection = openTextViewCollection;
            _adornmentFactory = adornmentFactory;
            _taggerProvider = taggerProvider;
        }

        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            foreach (VisualizationTarget target in targets)
            {
                _targets.Add(target);
                foreach (IWpfTextView view in _openTextViewCollection.GetTextViews(target.SyntaxNodeOrToken.SyntaxTree?.FilePath))
                {
                    ITextSnapshot snapshot = view.TextSnapshot;
                    var span = new SnapshotSpan(snapshot, System.Math.Min(target.Span.Start, snapshot.Length), 0);
                    var tag = new InterLineAdornmentTag((t, v, position) => _adornmentFactory.CreateAdornment(target),
                        true, view.LineHeight, HorizontalPositioningMode.TextRelative, 0);
                    _taggerProvider.GetTagger(view).Add(target, span, tag);
                }
            }
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            List<VisualizationTarget> cleared = targets.ToList();
            foreach (IWpfTextView view in _openTextViewCollection.TextViews)
            {
                InterLineHudTagger tagger = _taggerProvider.GetTagger(view);
                cleared.ForEach(tagger.Remove);
            }
            foreach (VisualizationTarget target in cleared)
            {
                _targets.Remove(target);
                _adornmentFactory.Release(target);
            }
        }

        public void ClearAll()
        {
            Clear(_targets.ToList());
        }
    }
}
