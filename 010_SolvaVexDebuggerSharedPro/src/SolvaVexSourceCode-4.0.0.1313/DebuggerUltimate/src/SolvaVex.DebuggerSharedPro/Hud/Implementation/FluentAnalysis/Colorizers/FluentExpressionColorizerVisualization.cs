/*
 * Decides which text effects to apply to fluent parts and records each application so that it can
 * be undone. For each incoming target that belongs to a selected part, the selected part gets a
 * foreground color on its name and bold text. It also gets a background while the results viewer
 * is visible, and semi-transparency over the text before and after the query. Any part marked
 * NotReachable gets strikethrough. Targets are routed to five underlying visualizations, and every
 * pairing is stored in a multi-value dictionary that Clear and ClearAll replay to remove exactly
 * what was drawn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Collections.Extensions;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Colorizers
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]

    internal class FluentExpressionColorizerVisualization : IHudVisualization
    {
        #region members
        private readonly IFluentPartState _fluentPartState;
        private readonly SelectedTextBackgroundVisualization _selectedPartTextBackground;
        private readonly StrikethroughTextVisualization _strikethrough;
        private readonly SemiTrasparentTextVisualization _semiTransparentVisualization;
        private readonly BoldTextVisualization _boldVisualization;
        private IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;
        private readonly SelectedFluentOperatorForegroundTextVisualization _selectedPartTextVisualization;
        /// <summary>
        /// Maps each underlying visualization to every target it was given; this is the only record
        /// that Clear and ClearAll use to undo effects.
        /// </summary>
        private readonly MultiValueDictionary<IHudVisualization, VisualizationTarget> _visualizationTargets;
        #endregion

        [ImportingConstructor]
        public FluentExpressionColorizerVisualization(
            IFluentPartState fluentPartState,
            SelectedTextBackgroundVisualization selectedPartTextBackground,
            StrikethroughTextVisualization strikethrough,
            SelectedFluentOperatorForegroundTextVisualization selectedPartTextVisualization,
            SemiTrasparentTextVisualization semiTransparentVisualization,
            BoldTextVisualization boldVisualization)
        {
            // Construction errors are only logged, which would leave _visualizationTargets null
            // and make every later call fail.
            try
            {
                _fluentPartState = fluentPartState;
                _selectedPartTextBackground = selectedPartTextBackground;
                _strikethrough = strikethrough;
                _selectedPartTextVisualization = selectedPartTextVisualization;
                _semiTransparentVisualization = semiTransparentVisualization;
                _boldVisualization = boldVisualization;

                _visualizationTargets = new MultiValueDictionary<IHudVisualization, VisualizationTarget>();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            var strikethroughTargets = new List<VisualizationTarget>();
            var selectedTextBckgroundTargets = new List<VisualizationTarget>();
            var selectedPartTextTargets = new List<VisualizationTarget>();
            var semiTransparentTargets = new List<VisualizationTarget>();
            var boldTargets = new List<VisualizationTarget>();

            // Fetched lazily; if the service is unavailable, the field stays null, the background
            // step is skipped, and the lookup is retried on the next call.
            if (_fluentPartResultsViewerDispatcher == null)
            {
                _fluentPartResultsViewerDispatcher = VisualStudioServices.ComponentModel.GetService<IFluentPartResultsViewerDispatcher>();
            }

            foreach (var visualizationTarget in targets)
            {
                // Targets are matched with == against each part's name-and-parameters target; a
                // target that belongs to no selected part gets no effect at all.
                var partViewModel = _fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.InvocationNameAndParametersVisualizationTarget == visualizationTarget);
                if (partViewModel == null)
                    continue;

                if (partViewModel.IsSelected)
                {
                    // The foreground color goes on the name target only, while bold and background
                    // go on the whole name-and-parameters target.
                    var nameNodeVisualization = partViewModel.InvocationNameVisualizationTarget;
                    selectedPartTextTargets.Add(nameNodeVisualization);

                    // The background is added only while the results viewer is showing.
                    if (_fluentPartResultsViewerDispatcher != null && _fluentPartResultsViewerDispatcher.IsVisible)
                    {
                        selectedTextBckgroundTargets.Add(visualizationTarget);
                    }
                    boldTargets.Add(visualizationTarget);

                    //not selected part
                    var startToSelectedStart =
                        TextSpan.FromBounds(0, partViewModel.OriginalLinqQuery.Span.Start);

                    // With a query span of 40..90 in a tree of length 200, the two spans are 0..40
                    // and 90..199.
                    var selectedEndToTheEnd = TextSpan.FromBounds(partViewModel.OriginalLinqQuery.Span.End,
                        partViewModel.OriginalLinqQuery.SyntaxTree.Length - 1);

                    // Both spans are attached to the OriginalLinqQuery node with an explicit span
                    // rather than to the part's own target.
                    semiTransparentTargets.Add(new VisualizationTarget(partViewModel.OriginalLinqQuery, startToSelectedStart));
                    semiTransparentTargets.Add(new VisualizationTarget(partViewModel.OriginalLinqQuery, selectedEndToTheEnd));
                }

                // Reachability is checked for every matched part, selected or not, so an
                // unselected unreachable part still gets strikethrough.
                if (partViewModel.Reachability == FluentPartReachability.NotReachable)
                {
                    strikethroughTargets.Add(visualizationTarget);
                }
            }
            // The five effects are applied in this order; a list can be empty, and it is still
            // passed on.
            Visualize(_semiTransparentVisualization, semiTransparentTargets);
            Visualize(_strikethrough, strikethroughTargets);
            Visualize(_selectedPartTextBackground, selectedTextBckgroundTargets);
            Visualize(_selectedPartTextVisualization, selectedPartTextTargets);
            Visualize(_boldVisualization, boldTargets);
        }

        private void Visualize(IHudVisualization visualization, IEnumerable<VisualizationTarget> targets)
        {
            // Targets are recorded before they are drawn, so Clear can find them even if the
            // visualization throws while drawing.
            _visualizationTargets.AddRange(visualization, targets);
            visualization.Visualize(targets);
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            foreach (var vis in _visualizationTargets.Keys.ToList())
            {
                // A recorded target is removed when its SyntaxNodeOrToken appears among the
                // requested targets, whatever its span. This means both semi-transparent ranges go
                // away whenever their query node is requested.
                var itemsToRemove = _visualizationTargets[vis].Where(t => t.SyntaxNodeOrToken.In(targets.Select(ty => ty.SyntaxNodeOrToken))).ToList();
                // Keys were copied with ToList and the matches materialized first, so removing
                // entries does not alter a collection that is being enumerated.
                itemsToRemove.ForEach(a => _visualizationTargets.Remove(vis, a));
                vis.Clear(itemsToRemove);
            }
        }

        public void ClearAll()
        {
            // Each visualization is asked to clear all the targets recorded for it, and then the
            // whole record is emptied in one step.
            foreach (var visualizationTarget in _visualizationTargets.Keys)
            {
                visualizationTarget.Clear(_visualizationTargets[visualizationTarget]);
            }
            _visualizationTargets.Clear();
        }
    }
}
