/*
 * Controls when the share visualization appears while debugging. It passes its dependencies and
 * the coordinator from the factory to SimpleHudVisualizationController. It stays enabled under any
 * settings. At each break it hands the base class the declaration of the code being debugged,
 * provided that code is a method-like declaration.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Share
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel.Composition;
    using global::DebuggerShared;
    using global::DebuggerShared.Hud;
    using global::DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
    using global::DebuggerShared.Roslyn;
    using global::DebuggerShared.Visualizer;
    using global::DebuggerShared.Visualizer.Suspendables;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using SolvaVex.Infrastructure.ExtensionMethods;
    using SafeDebuggerShared.Visualizer.Controller;

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShareController : SimpleHudVisualizationController
    {
        [ImportingConstructor]
        public ShareController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, ShareVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator) : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
        }

        /// <summary>
        /// The settings are ignored, so this visualization cannot be switched off through them.
        /// </summary>
        protected override bool ShouldBeEnabled(ElviRioSettings s)
        {
            return true;
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
        {
            // BaseMethodDeclarationSyntax covers methods, constructors, destructors and operators.
            // Any other context, including null, yields an empty set and so shows nothing.
            if(!(parseData.DebuggedCodeContext is BaseMethodDeclarationSyntax syntax))
                return ImmutableHashSet<SyntaxNodeOrToken>.Empty;

            // The whole declaration is converted into the node-or-token form the base class
            // consumes.
            return syntax.ToSyntaxNodeOrToken().Enumerate();
        }
    }
}
