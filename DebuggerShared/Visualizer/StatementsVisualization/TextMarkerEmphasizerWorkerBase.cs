using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.TextBackground;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    /// <summary>
    /// Puts SolvaVex's background behind the code under its marker (<see cref="_syntaxNodeUnderMarker"/>), and takes
    /// Visual Studio's own markers and current line highlight away from the views of that code while it is there.
    /// </summary>
    public abstract class TextMarkerEmphasizerWorkerBase : ITextMarkerEmphasizerWorker
    {
        protected readonly DebugController _debugController;
        protected readonly CompleteExpressionViewModelRepository _repository;
        protected readonly OpenTextViewCollection _openTextViews;
        protected readonly TextMarkerHelper _textMarkerHelper;
        protected readonly HighlightCodeLinesBackgroundVisualization _highlightLineOfCodeBackground;
        protected readonly List<TextMarkerHelper.HiddenTextMarker> _hiddenTextMarkers = new List<TextMarkerHelper.HiddenTextMarker>();
        private readonly List<IWpfTextView> _viewsWithoutLineHighlight = new List<IWpfTextView>();
        protected SyntaxNode _syntaxNodeUnderMarker;

        protected TextMarkerEmphasizerWorkerBase(DebugController debugController, CompleteExpressionViewModelRepository repository,
            OpenTextViewCollection openTextViews, TextMarkerHelper textMarkerHelper, HighlightCodeLinesBackgroundVisualization highlightLineOfCodeBackground)
        {
            _debugController = debugController;
            _repository = repository;
            _openTextViews = openTextViews;
            _textMarkerHelper = textMarkerHelper;
            _highlightLineOfCodeBackground = highlightLineOfCodeBackground;
        }

        public bool CanWaitForIdle => true;

        public void Start()
        {
            Initialize();
        }

        /// <summary>Subscribes to what moves the marker.</summary>
        public abstract void Initialize();

        /// <summary>Takes Visual Studio's markers away from the code under the marker, in each view of its file.</summary>
        protected void HideVsTextMarkers()
        {
            foreach (IWpfTextView view in GetViewsUnderMarker())
            {
                _hiddenTextMarkers.AddRange(_textMarkerHelper.HideTextMarkers(view, GetSpanUnderMarker(view)));
            }
        }

        protected void ShowVsTextMarkers()
        {
            _textMarkerHelper.ShowTextMarkers(_hiddenTextMarkers);
            _hiddenTextMarkers.Clear();
        }

        protected void HideCurrentLineHighlight()
        {
            foreach (IWpfTextView view in GetViewsUnderMarker().Where(v => !_viewsWithoutLineHighlight.Contains(v)))
            {
                _textMarkerHelper.HideCurrentLineHighlight(view);
                _viewsWithoutLineHighlight.Add(view);
            }
        }

        protected void RestoreCurrentLineHighlight()
        {
            foreach (IWpfTextView view in _viewsWithoutLineHighlight.Where(v => !v.IsClosed))
            {
                _textMarkerHelper.RestoreCurrentLineHighlight(view);
            }
            _viewsWithoutLineHighlight.Clear();
        }

        /// <summary>The debugging ended: no marker, and Visual Studio's own look back.</summary>
        protected void ShowDesignMode()
        {
            _highlightLineOfCodeBackground.ClearAll();
            ShowVsTextMarkers();
            RestoreCurrentLineHighlight();
            _syntaxNodeUnderMarker = null;
        }

        private IEnumerable<IWpfTextView> GetViewsUnderMarker()
        {
            string filePath = _syntaxNodeUnderMarker?.SyntaxTree.FilePath;
            return string.IsNullOrEmpty(filePath) ? Enumerable.Empty<IWpfTextView>() : _openTextViews.GetTextViews(filePath);
        }

        private SnapshotSpan GetSpanUnderMarker(IWpfTextView view)
        {
            ITextSnapshot snapshot = view.TextSnapshot;
            int start = System.Math.Min(_syntaxNodeUnderMarker.Span.Start, snapshot.Length);
            return new SnapshotSpan(snapshot, start, System.Math.Min(_syntaxNodeUnderMarker.Span.Length, snapshot.Length - start));
        }
    }
}
