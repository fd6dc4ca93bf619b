/*
 * Decides where the post-exception annotation appears when the debugger breaks. GetNodesImpl,
 * overridden from the base controller, asks the exception interceptor for a current exception and
 * turns the parsed break data into one syntax node: the node at the break position, or the
 * enclosing catch clause. HudUpdated from the base is re-raised as ExceptionHudUpdated for
 * IExceptionHudAware listeners. The tagger provider at the end supplies the inter-line tags the
 * visualization draws into.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text.Editor;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.PostException
{
    [Export(typeof(IExceptionHudAware))]
    [Export(typeof(PostExceptionHudController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PostExceptionHudController : InterLineHudVisualizationController, IExceptionHudAware
    {
        private readonly IExceptionInterceptor _exceptionInterceptor;
        public event EventHandler ExceptionHudUpdated;
        [ImportingConstructor]
        public PostExceptionHudController(OpenTextViewCollection openTextViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, PostExceptionVisualization visualization, ExceptionInterceptorFactory exceptionInterceptorFactory, VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator)
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            // Failures while wiring up are logged without an error notification and are not
            // rethrown, so construction completes.
            try
            {
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();
                // Relays every base HudUpdated as ExceptionHudUpdated, with this controller as
                // sender and empty arguments.
                HudUpdated += (a, b) =>
                    ExceptionHudUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }
        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(
            DebuggerBreakParseData parseData)
        {
            // With no current exception nothing is annotated, and the empty sequence at the end is
            // returned.
            var ex = _exceptionInterceptor.GetCurrentException();
            if (ex != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                SyntaxNode node = parseData.SyntaxTree.GetRoot().FindNode(parseData.DebuggerPosition);
                // The node at the break position is the default target; it is replaced only when
                // every catch-clause check below passes.
                var original = node;
                if (node != null)
                {
                    // Search for sub-nodes belonging to debugger location
                    var catchClause = parseData.GetDebuggerLocationContainedNodes<CatchClauseSyntax>().FirstOrDefault();

                    if (catchClause != null)
                    {
                        // Takes the first frame that has a source file, skipping frames without
                        // one, and compares lines only when that file has the same name as the
                        // node's file.
                        var stackTraceFrame = ex.CallStack.FirstOrDefault(c => c.HasSourceFile);
                        if (stackTraceFrame != null && stackTraceFrame.SourceFile.IsSameFileName(node.SyntaxTree.FilePath))
                        {
                            if (stackTraceFrame.LineNumber != node.GetStartLocation().Line)
                                original = catchClause;
                        }
                    }
                    // Yields exactly one target.
                    return original.ToSyntaxNodeOrToken().Yield();
                }
            }


            return Enumerable.Empty<SyntaxNodeOrToken>();
        }

        /// <summary>
        /// Active only when the base conditions hold and exception annotation is turned on in
        /// settings.
        /// </summary>
        protected override bool ShouldBeEnabled(ElviRioSettings s) => base.ShouldBeEnabled(s) && s.IsExceptionAnnotationEnabled;

        public bool IsShowingExceptionOverNode(SyntaxNode syntaxNode)
        {
            return Targets.Any();
        }
    }

    /// <summary>
    /// Registers an inter-line tagger provider for code views in the primary document role, keyed
    /// by the constant passed to the base.
    /// </summary>
    [Export]
    [Export(typeof(Microsoft.VisualStudio.Text.Tagging.IViewTaggerProvider))]
    [Microsoft.VisualStudio.Text.Tagging.TagType(typeof(InterLineAdornmentTag))]
    [Microsoft.VisualStudio.Utilities.ContentType("code")]

    [Microsoft.VisualStudio.Text.Editor.TextViewRole("PRIMARYDOCUMENT")]
    internal class PostExceptionTaggerProvider : InterLineHudTaggerProvider
    {
        private const string Key = "PostExceptionTagger";
        public PostExceptionTaggerProvider() : base(Key)
        {
        }
    }
}
