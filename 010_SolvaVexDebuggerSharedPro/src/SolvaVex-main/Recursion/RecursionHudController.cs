using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Recursion
{
    /// <summary>Shows the recursion annotation by the method the debugger is stopped in.</summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class RecursionHudController : SimpleHudVisualizationController
    {
        [ImportingConstructor]
        public RecursionHudController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, RecursionVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator) : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
        }

        protected override bool ShouldBeEnabled(ElviRioSettings s)
        {
            return s.IsRecursionAnnotationEnabled;
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
        {
            if (!(parseData.DebuggedCodeContext is MethodDeclarationSyntax syntax))
                return ImmutableHashSet<SyntaxNodeOrToken>.Empty;

            return syntax.ToSyntaxNodeOrToken().Enumerate();
        }
    }
}
