/*
 * Chooses where the setter-breakpoint annotation goes when the debugger stops; targets exist only
 * while the handler reports a setter breakpoint as just hit. The controller is enabled regardless
 * of settings. The tagger provider at the end supplies the inter-line tags the visualization uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.SetterBreakpointHit
{
    [Export(typeof(SetterBreakpointHudController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SetterBreakpointHudController : InterLineHudVisualizationController
    {
        private readonly SetterBreakpointHitHandler _setterBreakpointHitHandler;
        [ImportingConstructor]
        public SetterBreakpointHudController(OpenTextViewCollection openTextViewCollection, SetterBreakpointHitHandler setterBreakpointHitHandler, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, SetterBreakpointHitVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator)
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            try
            {
                _setterBreakpointHitHandler = setterBreakpointHitHandler;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            // Yields nothing unless a setter hit is current and the debugger location contains at
            // least one node.
            if (_setterBreakpointHitHandler.GetSetterBreakpointJustHitAdditionalData() != null && parseData.GetDebuggerLocationContainedNodes<SyntaxNode>().Any())
            {
                // The last contained node is the starting point for finding an enclosing property.
                var lastNodeInDebuggerLocation = parseData.GetDebuggerLocationContainedNodes<SyntaxNode>().Last();
                // Walks outward from that node, the node itself included, to the nearest property
                // declaration.
                var propertyDeclaration = lastNodeInDebuggerLocation.Ancestors(includeSelf: true).OfType<PropertyDeclarationSyntax>().FirstOrDefault();
            
                if(propertyDeclaration!=null)
                {
                    yield return propertyDeclaration.DescendantNodesAndSelf().First(n => n.SyntaxTree.GetDebuggerPosition(n.SpanStart)
                                                        .Line ==
                    parseData.DebuggerLocation.Line);
                }
                else
                    yield return lastNodeInDebuggerLocation;
               
                
            }
        }


        /// <summary>
        /// Unlike the post-exception controller, no setting can disable it.
        /// </summary>
        protected override bool ShouldBeEnabled(ElviRioSettings s) => true;
    }

    /// <summary>
    /// Inter-line tagger provider for code views in the primary document role, keyed by the
    /// constant passed to the base; the visualization imports it.
    /// </summary>
    [Export]
    [Export(typeof(Microsoft.VisualStudio.Text.Tagging.IViewTaggerProvider))]
    [Microsoft.VisualStudio.Text.Tagging.TagType(typeof(Microsoft.VisualStudio.Text.Editor.InterLineAdornmentTag))]
    [Microsoft.VisualStudio.Utilities.ContentType("code")]

    [Microsoft.VisualStudio.Text.Editor.TextViewRole("PRIMARYDOCUMENT")]
    internal class SetterBreakpointTaggerProvider : InterLineHudTaggerProvider
    {
        private const string Key = "SetterBreakpointTagger";
        [ImportingConstructor]
        public SetterBreakpointTaggerProvider() : base(Key)
        {
        }
    }
}
