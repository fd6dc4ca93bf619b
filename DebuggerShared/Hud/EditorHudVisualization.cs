using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud
{
    /// <summary>A HUD visualization drawn into every open editor of each target's file.</summary>
    public abstract class EditorHudVisualization : IHudVisualization
    {
        private readonly OpenTextViewCollection _openTextViewCollection;
        private readonly HashSet<VisualizationTarget> _targets = new HashSet<VisualizationTarget>();

        protected EditorHudVisualization(OpenTextViewCollection openTextViewCollection)
        {
            _openTextViewCollection = openTextViewCollection;
        }

        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            foreach (VisualizationTarget target in targets)
            {
                _targets.Add(target);
                foreach (IWpfTextView view in _openTextViewCollection.GetTextViews(target.SyntaxNodeOrToken.SyntaxTree?.FilePath))
                {
                    Show(view, target);
                }
            }
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            List<VisualizationTarget> cleared = targets.ToList();
            foreach (IWpfTextView view in _openTextViewCollection.TextViews)
            {
                cleared.ForEach(target => Hide(view, target));
            }
            foreach (VisualizationTarget target in cleared)
            {
                _targets.Remove(target);
                Forget(target);
            }
        }

        public void ClearAll()
        {
            Clear(_targets.ToList());
        }

        protected abstract void Show(IWpfTextView view, VisualizationTarget target);

        protected abstract void Hide(IWpfTextView view, VisualizationTarget target);

        /// <summary>Lets go of what was kept for a target no longer shown.</summary>
        protected abstract void Forget(VisualizationTarget target);
    }
}
