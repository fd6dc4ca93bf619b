/*
 * Fans hover targets out to two shared visualizations, a hover text background and semibold text,
 * and records in a multi-value dictionary which targets each one was given. Clear finds, for each
 * visualization, the recorded targets whose syntax node or token matches a requested target,
 * removes them from the record and clears them in that visualization. ClearAll clears every
 * recorded target and then empties the record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Collections.Extensions;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Hover
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionHoverVisualization : IHudVisualization
    {
        private readonly IFluentPartState _fluentPartState;
        private readonly HoverTextBackgroundVisualization _hoverTextBackgroundVisualization;
        private readonly SemiBoldTextVisualization _boldVisualization;
        /// <summary>
        /// Maps each inner visualization to the targets it currently shows. Clear and ClearAll use
        /// it to remove marks from the right visualization.
        /// </summary>
        private readonly MultiValueDictionary<IHudVisualization, VisualizationTarget> _visualizationTargets;


        [ImportingConstructor]
        public FluentExpressionHoverVisualization(
            IFluentPartState fluentPartState,
            HoverTextBackgroundVisualization hoverTextBackgroundVisualization,
            SemiBoldTextVisualization boldVisualization)
        {
            try
            {
                _fluentPartState = fluentPartState;
                _hoverTextBackgroundVisualization = hoverTextBackgroundVisualization;
                _boldVisualization = boldVisualization;
                _visualizationTargets = new MultiValueDictionary<IHudVisualization, VisualizationTarget>();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            // The input is enumerated once into two separate lists, so a lazy sequence is not run
            // twice and each inner visualization gets its own list.
            List<VisualizationTarget> copy = new List<VisualizationTarget>();
            List<VisualizationTarget> copy2 = new List<VisualizationTarget>();
            foreach (var visualizationTarget in targets)
            {
                copy.Add(visualizationTarget);
                copy2.Add(visualizationTarget);
            }



            Visualize(_hoverTextBackgroundVisualization, copy);

            Visualize(_boldVisualization, copy2);
        }

        private void Visualize(IHudVisualization visualization, IEnumerable<VisualizationTarget> targets)
        {
            _visualizationTargets.AddRange(visualization, targets);
            visualization.Visualize(targets);
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            // The keys are copied with ToList because the Remove calls below can change the key
            // set while the loop runs.
            foreach (var vis in _visualizationTargets.Keys.ToList())
            {
                // Matching is by SyntaxNodeOrToken rather than target identity, so a newly built
                // target for the same node still clears the recorded one. ToList fixes the matches
                // before they are removed.
                var toClear = _visualizationTargets[vis].Where(t => t.SyntaxNodeOrToken.In(targets.Select(ty => ty.SyntaxNodeOrToken))).ToList();
                toClear.ForEach(a => _visualizationTargets.Remove(vis, a));
                vis.Clear(toClear);
            }
        }

        public void ClearAll()
        {
            foreach (var vis in _visualizationTargets.Keys)
            {
                vis.Clear(_visualizationTargets[vis]);
            }

            // The record is emptied only after every visualization has been told to clear its
            // recorded targets.
            _visualizationTargets.Clear();
        }
    }
}
