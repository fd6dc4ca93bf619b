/*
 * Drives hover highlighting of a fluent expression. Highlight clears the current marks, remembers
 * the hovered part and converts it into a set of visualization targets, which it hands to the base
 * controller through UpdateCurrentTargets. The remembered part lets a theme change redraw the same
 * highlight. ClearAnnotation and every HUD update forget the part and clear everything.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Suspendables;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Hover
{
    [Export(typeof(IHighlightColorizer))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionHoverController : HudVisualizationControllerBase, IHighlightColorizer
    {
        /// <summary>
        /// Holds the part last passed to Highlight, or null after ClearAnnotation. OnThemeChanged
        /// repaints from it.
        /// </summary>
        private FluentPart _lastPartToHighlight;


        [ImportingConstructor]
        public FluentExpressionHoverController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            FluentExpressionHoverVisualization selectedexpressionColorVisualization, IThemingManager themingManager, VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator) : base(textViewCollection, debugController, delayedActionRunner,
            selectedexpressionColorVisualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            try
            {
                themingManager.ThemeChanged += OnThemeChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }




        public void Highlight(FluentPart partToHighlight)
        {
            // Clearing before storing the new part drops the previous hover's marks, so they never
            // linger beside the new highlight.
            ClearAll();
            _lastPartToHighlight = partToHighlight;
            HighlightInternal(_lastPartToHighlight);
        }

        public void ClearAnnotation()
        {
            _lastPartToHighlight = null;
            ClearAll();
        }

        protected override void InitiateHudUpdate()
        {
            // A HUD refresh discards the hover highlight instead of recomputing it. The next
            // Highlight call brings it back.
            ClearAnnotation();
        }

        private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // Everything is cleared and the remembered part is redrawn with the new theme. When no
            // part is remembered, an empty target set is pushed.
            ClearAll();
            HighlightInternal(_lastPartToHighlight);
        }

        private void HighlightInternal(FluentPart partToHighlight)
        {
            // A null part becomes an empty sequence, so UpdateCurrentTargets receives an empty set
            // rather than null.
            var immutableHashSet = ((partToHighlight?.Enumerate()) ?? System.Linq.Enumerable.Empty<FluentPart>()).Select(p =>
            {
                // For the first operation in the chain, the target is rebuilt from the syntax node
                // when the existing target wraps a node. When AsNode returns null (a token), or
                // for later operations, the part's own target is used unchanged.
                if (p.OperationIndex == 0)
                {
                    var node = p.InvocationNameAndParametersVisualizationTarget.SyntaxNodeOrToken.AsNode();
                    if (node != null)
                    {
                        return new VisualizationTarget(node);
                    }
                }

                return p.InvocationNameAndParametersVisualizationTarget;
            }).ToImmutableHashSet();
            UpdateCurrentTargets(immutableHashSet);
        }
    }
}
