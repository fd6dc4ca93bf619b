namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel.Composition;
    using global::DebuggerShared;
    using global::DebuggerShared.Hud;
    using global::DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
    using global::DebuggerShared.Visualizer;
    using global::DebuggerShared.Visualizer.Suspendables;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using SolvaVex.Infrastructure.ExtensionMethods;
    using SafeDebuggerShared.Visualizer.Controller;

    /// <summary>Shows the Predict bar by the end of the method the debugger is stopped in.</summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class PredictEndOfMethodController : SimpleHudVisualizationController
    {
        [ImportingConstructor]
        public PredictEndOfMethodController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, PredictEndOfMethodVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator) : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
        }

        protected override bool ShouldBeEnabled(ElviRioSettings s)
        {
            return s.IsPredictionEnabled;
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
        {
            if(!(parseData.DebuggedCodeContext is BaseMethodDeclarationSyntax syntax))
                return ImmutableHashSet<SyntaxNodeOrToken>.Empty;

            return ((SyntaxNodeOrToken)syntax.GetLastToken()).Enumerate();
        }
    }
}
