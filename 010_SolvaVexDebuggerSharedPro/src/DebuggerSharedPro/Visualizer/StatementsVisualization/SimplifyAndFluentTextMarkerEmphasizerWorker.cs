/*
 * Puts a background highlight on the expression being inspected and hides Visual Studio's own text
 * markers and current-line highlight while the highlight is shown. Initialize must run first; it
 * subscribes to design-mode entry, repository updates and fluent-state changes. The last two both
 * rerun UpdateMarkers. _syntaxNodeUnderMarker records what is currently highlighted, and
 * UpdateMarkers compares against it to decide whether to redraw.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.StatementsVisualization
{
    using System;
    using System.Collections.Immutable;
    using System.ComponentModel.Composition;
    using System.Linq;
    using global::DebuggerShared.Hud;
    using global::DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
    using global::DebuggerShared.Hud.Implementation.Simplify;
    using global::DebuggerShared.Hud.TextBackground;
    using SolvaVex.Infrastructure.ExtensionMethods;
    using global::DebuggerShared.Services.ErrorNotification;
    using SafeDebuggerShared.Visualizer.Controller;
    using global::DebuggerShared.Visualizer.StatementsVisualization;
    using Hud.Implementation.FluentAnalysis.Model;

    [Export(typeof(ITextMarkerEmphasizerWorker)),
     PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyAndFluentTextMarkerEmphasizerWorker : TextMarkerEmphasizerWorkerBase
    {
        private readonly IFluentPartState _fluentPartState;
        private PredictOrchestrator _predictOrchestrator;

        [ImportingConstructor]
        public SimplifyAndFluentTextMarkerEmphasizerWorker(
            DebugController debugController,
            CompleteExpressionViewModelRepository repository,
            IFluentPartState fluentPartState,
            OpenTextViewCollection openTextViews,
            TextMarkerHelper textMarkerHelper,
            HighlightCodeLinesBackgroundVisualization highlightLineOfCodeBackground
        ) : base(debugController, repository, openTextViews, textMarkerHelper, highlightLineOfCodeBackground)
        {
            try
            {
                this._fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
            
        }

        /// <summary>
        /// None of the handlers fire until this runs.
        /// </summary>
        public override void Initialize()
        {
            _debugController.EnterDesignMode += DebugControllerOnEnterDesignMode;
            _repository.ViewModelsUpdated += Repository_ViewModelsUpdated;
            _fluentPartState.ActiveStateChanged += FluentPartState_ActiveStateChanged;
        }

        void DebugControllerOnEnterDesignMode(object sender, global::DebuggerShared.Services.EventArgs.DebugModeChangedEventArgs e)
        {
            ShowDesignMode();
        }

        void Repository_ViewModelsUpdated(object sender, EventArgs e)
        {
            UpdateMarkers();
        }

        void FluentPartState_ActiveStateChanged(object sender, EventArgs e)
        {
            UpdateMarkers();
        }

        private void UpdateMarkers()
        {
            // When fluent analysis is active its selected part wins; otherwise the repository's
            // active visualization decides what is highlighted.
            if (_fluentPartState.Active)
            {
                // Fallback order: the explicitly selected part, then the first selected invocation
                // part, then the first part of all. Null only when all three are empty.
                var visualizedPart = _fluentPartState.SelectedPart
                                     ?? _fluentPartState.SelectedInvocationParts.FirstOrDefault()
                                     ?? _fluentPartState.Parts.FirstOrDefault();
                if (visualizedPart != null)
                {
                    var syntaxNodeToUnderline = visualizedPart.OriginalLinqQuery;

                    // If the same query is already underlined, nothing is touched, so repeated
                    // events do not redraw.
                    if (_syntaxNodeUnderMarker != syntaxNodeToUnderline)
                    {
                        // The old background is cleared before the new node is recorded and drawn,
                        // so two highlights never overlap.
                        _highlightLineOfCodeBackground.ClearAll();
                        _syntaxNodeUnderMarker = syntaxNodeToUnderline;
                        _hiddenTextMarkers.Clear();
                        HideVsTextMarkers();
                        HideCurrentLineHighlight();
                        _highlightLineOfCodeBackground.Visualize(new VisualizationTarget(syntaxNodeToUnderline).Enumerate());
                        return;
                    }
                }
                else
                {
                    // With no part to show, the editor's own markers and line highlight come back.
                    _highlightLineOfCodeBackground.ClearAll();
                    ShowVsTextMarkers();
                    RestoreCurrentLineHighlight();
                    return;
                }
            }
            else
            {
                // Evaluation display never gets a custom highlight; the editor's normal markers
                // are restored instead.
                if (_repository.CurrentDisplayType == StatementDisplayType.Evaluation)
                {
                    _highlightLineOfCodeBackground.ClearAll();
                    ShowVsTextMarkers();
                    RestoreCurrentLineHighlight();
                    return;
                }

                // This is null when there is no active view model, which is treated as nothing to
                // highlight.
                var newTarget = _repository.ActiveVisualizationViewModel?.ExpressionBeingVisualized;
                // Restoring only on change avoids flicker. For example, moving from expression A
                // to B clears A and restores the markers; B is then hidden and drawn below. Moving
                // from B to null restores the markers and draws nothing.
                if (_syntaxNodeUnderMarker != newTarget)
                {
                    _highlightLineOfCodeBackground.ClearAll();
                    ShowVsTextMarkers();
                    RestoreCurrentLineHighlight();
                }

                _syntaxNodeUnderMarker = newTarget;
                if (_syntaxNodeUnderMarker != null)
                {
                    // Runs on every update while a target exists, even an unchanged one, so the
                    // highlight is repainted each time.
                    HideVsTextMarkers();
                    HideCurrentLineHighlight();
                    _highlightLineOfCodeBackground.Visualize(new VisualizationTarget(_syntaxNodeUnderMarker).Enumerate());
                }
            }
        }
    }
}
