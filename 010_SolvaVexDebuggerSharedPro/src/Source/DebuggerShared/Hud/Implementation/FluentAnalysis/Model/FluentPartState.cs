/*
 * Holds the state of the fluent-query analysis HUD. For each LINQ invocation registered through
 * SetInvocationParts, it rewrites the syntax and has the jitted-code evaluator prepare a
 * graph-building invocation. It then records one FluentPart per operator, with the source spans
 * used to draw names, arguments and exception markers. A FlowGraphAnalyzer for a query is built
 * lazily by evaluating a serialize call in the debuggee and deserializing the result, and whether
 * the selected part's query has one decides Active. Selected, highlighted and pinned parts are
 * three separate references whose setters keep part flags and range flags in step and raise change
 * events. SemanticModel and FluentToOriginalQueryMap must be set before registering, and ClearAll
 * drops everything, first evaluating a cleanup expression in the debuggee when a graph was
 * fetched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.FluentAnalysis;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI.Controls.Toast;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model
{
    /// <summary>
    /// Exported both as the interface and as the concrete type with a shared creation policy, so
    /// every importer from the same MEF container gets this one instance and sees the same
    /// selection, pins and cached graphs.
    /// </summary>
    [Export(typeof(IFluentPartState))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class FluentPartState : IFluentPartState,IExceptionHudAware
    {
        /// <summary>
        /// Prepares the graph-building invocations in SetInvocationParts, supplies their evaluable
        /// expression text in BuildFlowGraphAnalyzer, and has its cache dropped in ClearAll.
        /// </summary>
        private readonly JittedCodeEvaluator _injector;
        /// <summary>
        /// Set once a graph has been serialized in the debuggee and reset only after the cleanup
        /// expression evaluates without error, so a failed cleanup is tried again on the next
        /// ClearAll.
        /// </summary>
        private bool _needToCleanDebugee;
        /// <summary>
        /// One container per registered invocation; Dictionary.Add in SetInvocationParts throws if
        /// the same invocation is registered twice before ClearAll. Parts, FluentInvocations and
        /// every lookup by EntireLinqQuery read from this map.
        /// </summary>
        private readonly Dictionary<InvocationExpressionSyntax, InvocationPartsContainer> _invocationToPartsContainersMapping = new Dictionary<InvocationExpressionSyntax, InvocationPartsContainer>();
        /// <summary>
        /// Keys of FluentToOriginalQueryMap already given to a part, so syntactically equivalent
        /// operators such as two identical Where calls are paired with different original nodes
        /// instead of both with the first.
        /// </summary>
        private readonly HashSet<SyntaxNode> _usedNodesForParts = new HashSet<SyntaxNode>();
        /// <summary>
        /// Container that holds the selected part, found by searching all containers; null when
        /// nothing is selected or the value is not a registered part.
        /// </summary>
        private InvocationPartsContainer _selectedPartsContainer;

        [ImportingConstructor]
        public FluentPartState(JittedCodeEvaluator injector)
        {
            // A failure here is logged without any UI instead of being thrown, so MEF composition
            // still yields an instance.
            try
            {
                _injector = injector;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",ex);
            }
        }

        public event EventHandler<FluentPartChangedEventArgs> SelectedPartChanged;
        public event EventHandler ActiveStateChanged;
        public event EventHandler ExceptionHudUpdated;
        public event EventHandler<FluentPartChangedEventArgs> HighlightedPartChanged;
        public event EventHandler<FluentPartChangedEventArgs> PinnedPartChanged;
        public bool Active { get; private set; }
        public bool PartialResultsWindowShownOnce { get; set; }

        /// <summary>
        /// Active is derived rather than set: it is true exactly when the selected part's query
        /// already has a built analyzer. ActiveStateChanged fires only when the value flips, and
        /// telemetry is recorded only on the flip to true, so repeated calls have no visible
        /// effect.
        /// </summary>
        public bool TryActivate()
        {
            bool oldState = Active;

            Active = SelectedLinqGraphAnalyzer != null;
            if (oldState != Active)
            {
                TrackOpenFluentFeatureOnTelemetryIfNeeded();
                ActiveStateChanged?.Invoke(this, EventArgs.Empty);
            }
            return Active;
        }

        private void TrackOpenFluentFeatureOnTelemetryIfNeeded()
        {
            // Reached only after a state change, so the action is recorded once per activation,
            // not on every TryActivate call.
            if (Active)
                SafeDebuggerShared.Services.Telemetries.CompositeTelemetryService.Instance.TrackAction(SafeDebuggerShared.Services.Telemetries.TelemetryAction.FluentActivated, SolvaVexContext.FluentAnalysis);
        }

        /// <summary>
        /// Raises ActiveStateChanged only if the state was active, so calling it while already
        /// inactive does nothing.
        /// </summary>
        public void Deactivate()
        {
            bool oldState = Active;
            Active = false;
            if (oldState != Active)
                ActiveStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only parts currently in Parts can be selected; any other value, including a part left
        /// over from before ClearAll, is stored as null and deactivates the state.
        /// SelectedPartChanged is raised only when TryActivate succeeds, so selecting a part whose
        /// analyzer is not built yet updates the flags but raises no selection event; a later build
        /// raises only ActiveStateChanged.
        /// </summary>
        public FluentPart SelectedPart
        {
            get
            {
                return _selectedPart;
            }
            set
            {
                if (_selectedPart != value)
                {
                    FluentPart oldSelectedValue = _selectedPart;
                    // Resolved through Parts instead of assigned directly, so a value not
                    // registered in any container becomes null.
                    _selectedPart = Parts.SingleOrDefault(p => p == value);
                    if (_selectedPart != null)
                        _selectedPart.IsSelected = true;
                    // Clears IsSelected on every other part, across all registered queries, so at
                    // most one part carries the flag.
                    Parts.Where(p => p != _selectedPart).ForEach(p => p.IsSelected = false);
                    // Searched with the incoming value, so for an unregistered value the container
                    // also becomes null and SelectedInvocationParts turns empty.
                    _selectedPartsContainer= _invocationToPartsContainersMapping.Values.SingleOrDefault(c=>c.Parts.Contains(value));
                    if (_selectedPart == null)
                        Deactivate();
                    else if (TryActivate())
                        SelectedPartChanged?.Invoke(this, new FluentPartChangedEventArgs(oldSelectedValue, _selectedPart));
                    // Runs after activation and the event so the range flags match the new
                    // selection; when the selection became null it just clears them.
                    RefreshPartsFromSelectedToPinned();
                }
            }
        }

        /// <summary>
        /// Same resolve-and-flag pattern as SelectedPart but without touching Active; the event is
        /// raised on every set with a different value, even when that value resolves to null.
        /// </summary>
        public FluentPart HighlightedPart
        {
            get
            {
                return _highlightedPartChanged;
            }
            set
            {
                if (_highlightedPartChanged != value)
                {
                    FluentPart oldSelectedValue = _highlightedPartChanged;
                    _highlightedPartChanged = Parts.SingleOrDefault(p => p == value);
                    if (_highlightedPartChanged != null)
                        _highlightedPartChanged.IsHighlighted = true;
                    Parts.Where(p => p != _highlightedPartChanged).ForEach(p => p.IsHighlighted = false);
                    HighlightedPartChanged?.Invoke(this, new FluentPartChangedEventArgs(oldSelectedValue, _highlightedPartChanged));
                    // Only the hovered-to-pinned range depends on the highlighted part, so the
                    // selected-to-pinned range is not refreshed here.
                    RefreshHighlightedFromHoveredToPinned();
                }
            }
        }

         /// <summary>
         /// Pinning moves one end of both ranges, so both range refreshes run after the event. As
         /// with the other setters, an unregistered value stores null and clears IsPinned on every
         /// part.
         /// </summary>
         public FluentPart PinnedPart
        {
            get
            {
                return _pinnedPart;
            }
            set
            {
                if (_pinnedPart != value)
                {
                    FluentPart oldSelectedValue = _pinnedPart;
                    _pinnedPart = Parts.SingleOrDefault(p => p == value);
                    if (_pinnedPart != null)
                        _pinnedPart.IsPinned = true;
                    Parts.Where(p => p != _pinnedPart).ForEach(p => p.IsPinned = false);
                    PinnedPartChanged?.Invoke(this, new FluentPartChangedEventArgs(oldSelectedValue, _pinnedPart));
                    RefreshHighlightedFromHoveredToPinned();
                    RefreshPartsFromSelectedToPinned();
                }
            }
        }

        /// <summary>
        /// Pure lookup that never builds anything; it stays null until GetOrCreateLinqGraphAnalyzer
        /// has stored an analyzer for the selected part's query, and TryActivate uses that to
        /// decide Active.
        /// </summary>
        public FlowGraphAnalyzer SelectedLinqGraphAnalyzer
        {
            get
            {
                FluentPart selectedPart = SelectedPart;
                if (selectedPart != null)
                {
                    // Containers are keyed by the invocation node passed to SetInvocationParts,
                    // which each part carries as EntireLinqQuery.
                    if (_invocationToPartsContainersMapping.TryGetValue(selectedPart.EntireLinqQuery,out var container))
                    {
                        return container.LinqGraphAnalyzer;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when nothing is selected; otherwise builds the analyzer on first use, which
        /// evaluates code in the debuggee.
        /// </summary>
        public FlowGraphAnalyzer GetOrCeateSelectedLinqGraphAnalyzer()
        {
            FluentPart selectedPart = SelectedPart;
            if (selectedPart != null)
            {
                return GetOrCreateLinqGraphAnalyzer(selectedPart);
            }
            return null;
        }

        public FlowGraphAnalyzer GetOrCeateSpecificLinqGraphAnalyzer(FluentPart part)
        {
            return GetOrCreateLinqGraphAnalyzer(part);
        }

        /// <summary>
        /// Caches the analyzer on the container so each query's graph is fetched from the debuggee
        /// once. A failed build stores null, so the next call tries again. TryActivate runs after a
        /// build because Active depends on the selected part's analyzer; building for a part of
        /// another query does not by itself change Active.
        /// </summary>
        private FlowGraphAnalyzer GetOrCreateLinqGraphAnalyzer(FluentPart selectedPart)
        {
            if (_invocationToPartsContainersMapping.TryGetValue(selectedPart.EntireLinqQuery, out var container))
            {
                if (container.LinqGraphAnalyzer == null)
                { 
                    container.LinqGraphAnalyzer = BuildFlowGraphAnalyzer(selectedPart);
                    TryActivate();
                }
                return container.LinqGraphAnalyzer;
            }
            return null;
        }

        /// <summary>
        /// Empty rather than null when nothing is selected, so callers can enumerate without a
        /// check.
        /// </summary>
        public IEnumerable<FluentPart> SelectedInvocationParts => _selectedPartsContainer?.Parts ?? Enumerable.Empty<FluentPart>();
        /// <summary>
        /// Flattened live view over every container; after ClearAll it yields nothing, which is why
        /// earlier parts can no longer be selected, highlighted or pinned.
        /// </summary>
        public IEnumerable<FluentPart> Parts => _invocationToPartsContainersMapping.Values.SelectMany(c => c.Parts);
        public IEnumerable<InvocationExpressionSyntax> FluentInvocations=> _invocationToPartsContainersMapping.Keys;
        /// <summary>
        /// Must be set before SetInvocationParts, since both syntax rewriters are built with it.
        /// </summary>
        public SemanticModel SemanticModel { get;  set; }
        /// <summary>
        /// FindNextEquivalentNodeInfo enumerates this map, so it must be non-null while invocations
        /// are registered; ClearAll sets it back to null.
        /// </summary>
        public Dictionary<SyntaxNode, NodeInfo> FluentToOriginalQueryMap { get; set; }
        public Dictionary<SyntaxNode, NodeInfo> FluentLambdaToOriginalNodeMap { get; set; }

        /// <summary>
        /// Registers one invocation. The flow tracer rewrite is stored on a new container. The
        /// graph rewrite yields the graph-building node that the evaluator prepares for later
        /// evaluation. One part is created for each extension the graph rewriter reports, in its
        /// enumeration order. Extensions matched to an original node whose ShowIt is false get no
        /// part, and unmatched extensions become non-transformed parts.
        /// </summary>
        public void SetInvocationParts(InvocationExpressionSyntax invocationExpressionSyntax, SyntaxNode originalLinqQuery, bool invocationThrowException, bool isIQueryableSyntax)
        {
            var invocationContainer =
                new InvocationPartsContainer(new FlowTracerSyntaxRewriter(invocationExpressionSyntax, SemanticModel).Visit(invocationExpressionSyntax));
            // Added before any part is built, so a duplicate invocation throws here and leaves the
            // earlier registration as it was.
            _invocationToPartsContainersMapping.Add(invocationExpressionSyntax, invocationContainer);
            var graphSyntaxRewriter = new FlowGraphSyntaxRewriter(invocationExpressionSyntax, SemanticModel);
            graphSyntaxRewriter.Visit(invocationExpressionSyntax);
            // All parts of this invocation share the same BuildGraphNode; BuildFlowGraphAnalyzer
            // later asks the evaluator for the expression prepared for that node.
            _injector.CreateInvocationToGeneratePE(graphSyntaxRewriter.BuildGraphNode, originalLinqQuery, invocationExpressionSyntax,typeof(FlowGraph));

            var extensionsByIndex = graphSyntaxRewriter.ExtensionsByIndex;
            foreach (var extension in extensionsByIndex)
            {
                // Each call uses up one original node, so the loop order decides which of several
                // equivalent originals a part is paired with.
                var originalNodeInfo = FindNextEquivalentNodeInfo(extension);
                if (originalNodeInfo != null && !originalNodeInfo.ShowIt)
                    continue;

                // isTransformedSyntax marks parts matched to an original node; those take their
                // display spans from the original node instead of the fluent one.
                var part = new FluentPart(
                    graphSyntaxRewriter.GetOperationIndex(extension),
                    graphSyntaxRewriter.BuildGraphNode,
                    invocationExpressionSyntax,
                    originalLinqQuery,
                    isTransformedSyntax: originalNodeInfo != null,
                    invocationThrowException: invocationThrowException,
                    isIQueryableSyntax: isIQueryableSyntax);
                SetVisualizationTargets(part, extension, originalNodeInfo);
                invocationContainer.AddPart(part);
            }
        }

        /// <summary>
        /// Looks for a key structurally equivalent to the extension and prefers the first one not
        /// yet used; if every equivalent key is used, it falls back to the first equivalent one
        /// met. Example: keys A and B both equivalent, A met first and already used, so B is
        /// returned and marked; a third equivalent extension then gets A again. Returns null when
        /// no key is equivalent.
        /// </summary>
        private NodeInfo FindNextEquivalentNodeInfo(SyntaxNode extensionNode)
        {

            SyntaxNode result = null;
            foreach (var mapping in FluentToOriginalQueryMap)
            {
                var key = mapping.Key;

                if (SyntaxFactory.AreEquivalent(key, extensionNode))
                {
                    if (!_usedNodesForParts.Contains(key))
                    {
                        result = key;
                        break;
                    }
                    else if (result == null)
                    {
                        result = key;
                    }
                }
            }

            if (result == null)
            {
                return null;
            }
            _usedNodesForParts.Add(result);
            return FluentToOriginalQueryMap[result];
        }

        /// <summary>
        /// The main target is an empty span at the end of the fluent node and also serves as the
        /// part's key in its container. The original target points at the end of the original span
        /// for matched parts and is the same object otherwise.
        /// </summary>
        private void SetVisualizationTargets(FluentPart part, SyntaxNode fluentNode, NodeInfo nodeInfo)
        {
            part.PartVisualizationTargetWithEndTextSpan = new VisualizationTarget(fluentNode, GetTextSpan(fluentNode));
            if (part.IsTransformedSyntax)
                part.OriginalPartVisualizationTargetWithEndTextSpan = new VisualizationTarget(nodeInfo.Node, GetTextSpan(nodeInfo.Span));
            else
                part.OriginalPartVisualizationTargetWithEndTextSpan = part.PartVisualizationTargetWithEndTextSpan;
            SetVisualizationTargets(part, nodeInfo);
        }

        private void SetVisualizationTargets(FluentPart part, NodeInfo nodeInfo)
        {
            // Operation index 0 is treated as the query's source, labelled Source or with its
            // keyword instead of an operator name.
            if (part.OperationIndex == 0)
            {
                SetSourceVisualizationTarget(part, nodeInfo);
            }
            else
            {
                SetNotSourceVisualizationTarget(part, nodeInfo);
            }
        }

        private void SetNotSourceVisualizationTarget(FluentPart part, NodeInfo nodeInfo)
        {
            if (part.IsTransformedSyntax)
            {
                SetComprehensionVisualizationTarget(part, nodeInfo);
            }
            else
            {
                SetFluentVisualizationTarget(part);
            }
        }

        /// <summary>
        /// For a call shaped like x.Where(...), the name target covers Where and the
        /// name-and-arguments span runs from the name's start to the end of the argument list, e.g.
        /// a name at 40–45 with arguments ending at 60 gives 40–60. Anything not shaped like a
        /// member-access call falls back to the end-of-node target and is labelled with its full
        /// trimmed text.
        /// </summary>
        private void SetFluentVisualizationTarget(FluentPart part)
        {
            var invocationExpressionSyntax = part.PartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode() as InvocationExpressionSyntax;
            var nameSyntax = (invocationExpressionSyntax?.Expression as MemberAccessExpressionSyntax)?.Name;

            if (nameSyntax == null)
            {
                part.OperationName = part.PartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode().ToFullString().Trim();
                part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
                part.InvocationNameAndParametersVisualizationTarget = part.ExceptionVisualizationTarget;
                part.InvocationNameVisualizationTarget = part.ExceptionVisualizationTarget;
            }
            else
            {
                var parameters = invocationExpressionSyntax.ArgumentList;
                part.OperationName = nameSyntax.ToFullString().Trim();
                part.InvocationNameVisualizationTarget = new VisualizationTarget(nameSyntax);
                part.InvocationNameAndParametersVisualizationTarget =
                    new VisualizationTarget(
                        nameSyntax,
                        TextSpan.FromBounds(
                            nameSyntax.SpanStart,
                            parameters?.Span.End ?? nameSyntax.Span.End
                        )
                       );
                part.ExceptionVisualizationTarget = part.InvocationNameAndParametersVisualizationTarget;
            }

        }

        /// <summary>
        /// Matched parts are drawn on the original node. When NodeInfo carries a keyword token, the
        /// label is that token's text, the name target is the token's span and the wider target is
        /// nodeInfo.Span. Otherwise the original node is handled like a fluent call, using its
        /// member name or, failing that, its trimmed text.
        /// </summary>
        private void SetComprehensionVisualizationTarget(FluentPart part, NodeInfo nodeInfo)
        {
            if (nodeInfo.Keyword != null)
            {
                var token = nodeInfo.Keyword.Value;
                part.OperationName = token.ValueText;
                part.InvocationNameVisualizationTarget = new VisualizationTarget(nodeInfo.Node, token.Span);
                part.InvocationNameAndParametersVisualizationTarget = new VisualizationTarget(nodeInfo.Node, nodeInfo.Span);
                part.ExceptionVisualizationTarget = part.InvocationNameAndParametersVisualizationTarget;
            }
            else
            {
                var invocationExpressionSyntax = nodeInfo.Node as InvocationExpressionSyntax;
                var nameSyntax = (invocationExpressionSyntax?.Expression as MemberAccessExpressionSyntax)?.Name;

                if (nameSyntax == null)
                {
                    part.OperationName = nodeInfo.Node.ToFullString().Trim();
                    part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
                    part.InvocationNameAndParametersVisualizationTarget = part.ExceptionVisualizationTarget;
                    part.InvocationNameVisualizationTarget = part.ExceptionVisualizationTarget;
                }
                else
                {
                    part.OperationName = nameSyntax.ToFullString().Trim();
                    part.InvocationNameVisualizationTarget = new VisualizationTarget(nameSyntax);
                    part.InvocationNameAndParametersVisualizationTarget = new VisualizationTarget(
                        nameSyntax,
                        TextSpan.FromBounds(
                            nameSyntax.SpanStart,
                            invocationExpressionSyntax.ArgumentList?.Span.End ?? nameSyntax.Span.End
                        )
                    );
                    part.ExceptionVisualizationTarget = part.InvocationNameAndParametersVisualizationTarget;
                }


            }
        }

        /// <summary>
        /// A matched source points both its exception and name-and-arguments targets at
        /// nodeInfo.Span and is labelled with the keyword text or Source. An unmatched source is
        /// labelled Source, and its exception target stays at the end of the node. When that node
        /// is a member-access call, the name target is the member name and the wider target is the
        /// whole invocation.
        /// </summary>
        private void SetSourceVisualizationTarget(FluentPart part, NodeInfo nodeInfo)
        {
            if (part.IsTransformedSyntax)
            {
                part.ExceptionVisualizationTarget = new VisualizationTarget(nodeInfo.Node, nodeInfo.Span);
                part.InvocationNameAndParametersVisualizationTarget = new VisualizationTarget(nodeInfo.Node, nodeInfo.Span);
                TextSpan originalTextSpan;
                if (nodeInfo.Keyword != null)
                {
                    var token = nodeInfo.Keyword.Value;
                    part.OperationName = token.ValueText;
                    originalTextSpan = token.Span;
                }
                else
                {
                    part.OperationName = "Source";
                    originalTextSpan = nodeInfo.Node.Span;
                }
                part.InvocationNameVisualizationTarget = new VisualizationTarget(nodeInfo.Node, originalTextSpan);

            }
            else
            {
                var invocationExpressionSyntax = part.PartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode() as InvocationExpressionSyntax;
                var nameSyntax = (invocationExpressionSyntax?.Expression as MemberAccessExpressionSyntax)?.Name;

                part.OperationName = "Source";

                if (nameSyntax == null)
                {
                    part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
                    part.InvocationNameAndParametersVisualizationTarget = part.ExceptionVisualizationTarget;
                    part.InvocationNameVisualizationTarget = part.ExceptionVisualizationTarget;
                }
                else
                {
                    part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
                    part.InvocationNameVisualizationTarget = new VisualizationTarget(nameSyntax);
                    part.InvocationNameAndParametersVisualizationTarget =
                        new VisualizationTarget(invocationExpressionSyntax);
                }
            }
        }

        /// <summary>
        /// Both overloads reduce to an empty span at the end, e.g. a node spanning 10 to 25 yields
        /// start 25 with length 0, so targets mark where an operator ends rather than its whole
        /// text.
        /// </summary>
        private TextSpan GetTextSpan(SyntaxNode node)
        {
            return new TextSpan(node.Span.End, 0);
        }

        private TextSpan GetTextSpan(TextSpan span)
        {
            return new TextSpan(span.End, 0);
        }

        /// <summary>
        /// Fetches one query's graph from the debuggee. The evaluator's expression for the part's
        /// graph node is extended with a SerializeToFile call and evaluated. The raw string of the
        /// result is passed to FlowGraphProxy.DeserializeFromFile, and the graph is wrapped in an
        /// analyzer. Every failure is logged, shown as a toast against the part and returned as
        /// null rather than thrown.
        /// </summary>
        private FlowGraphAnalyzer BuildFlowGraphAnalyzer(FluentPart selectedPart)
        {
            var invocationResult =  _injector.GetOrCreateJittedCodeExpression(selectedPart.BuildGraphNode);
            if (invocationResult.Error != null)
            {
                ToastManager.ToastError(invocationResult.Error.UserMessage,selectedPart);
                return null;
            }
            string expression = invocationResult.InvocationExpression + ".SerializeToFile()";

            // Timing covers evaluation and deserialization together and is logged only on success.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            IDataValue evaluateResult = EvaluateWithThreadSlippingIfNecessary(expression);
            string evalFailLog = "An error occurred while evaluating LINQ query.";
            string rawString;
            // An InvalidDataValue means the evaluation itself failed; its text is appended to the
            // toast only when it is not blank.
            if (evaluateResult is InvalidDataValue invalidValue)
            {
                IDataValue member = invalidValue.GetMemberForComparison("StackTrace");
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Cannot show LINQ operator results because an error has occured in the debugee: {invalidValue} \r\n" +
                    $"when evaluating: {expression}. \r\n{member}");
                string invalidValueToString = invalidValue.ToString();
                if (!string.IsNullOrWhiteSpace(invalidValueToString))
                {
                    ToastManager.ToastError(evalFailLog + "\n" + invalidValueToString, selectedPart);
                }
                else
                {
                    ToastManager.ToastError(evalFailLog , selectedPart);
                }
                return null;

            }

            var debugValue = evaluateResult as DebugValue;
            // A value that is not a DebugValue, or one representing a thrown exception, is logged
            // with its message, stack trace and any non-null inner exception, while the toast
            // shows only the generic message.
            if (debugValue == null || debugValue.RepresentsThrownException)
            {
                IDataValue member = debugValue?.GetMemberForComparison("StackTrace");
                IDataValue messageValue = debugValue?.GetMemberForComparison("Message");
                IDataValue innerException = debugValue?.GetMemberForComparison("InnerException");
                IDataValue innerExceptioStackTrace = innerException?.GetMemberForComparison("StackTrace");
                string warning = "Failed to serialize graph, received error: " + evaluateResult + " \r\n" +
                    "Exception message was: " + messageValue + " \r\n " +
                    $"when evaluating: {expression}. \r\n{member}";
                if (innerException != null && !innerException.IsNull)
                {
                    warning += $"\r\nInner Exception: {innerException}\r\n{innerExceptioStackTrace}";
                }
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(warning);
                ToastManager.ToastError(evalFailLog, selectedPart);
                return null;
            }
            else
            {
                rawString = debugValue.GetRawString();
            }
            // Marked before deserializing, so even if reading the result fails below, ClearAll
            // still runs the debuggee cleanup.
            MarkThatShouldCleanDebugeeGraph();
            FlowGraphProxy flowGraphResult = null;
            try
            {
                flowGraphResult = FlowGraphProxy.DeserializeFromFile(rawString);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed desirializing fluent graph from file " + rawString, ex);
                ToastManager.ToastError(evalFailLog, selectedPart);
                return null;
            }
            stopWatch.Stop();
            string msg = string.Format("Succeed geting flow graph with id={0}. \r\nTotal time for serialize and de-serialize FlowGraph using ProtoBug file {1} millisecond", flowGraphResult.Id, stopWatch.ElapsedMilliseconds);
            Logger.SolvaVex.Info(msg);
            return new FlowGraphAnalyzer(flowGraphResult);
        }

        private void MarkThatShouldCleanDebugeeGraph()
        {
            _needToCleanDebugee = true;
        }

        /// <summary>
        /// Evaluates a fixed cleanup expression in the debuggee; on an invalid or thrown result it
        /// only logs a warning and leaves the flag set.
        /// </summary>
        private void CleanDebugeeData()
        {
            string expression = "P_F_A.Misc.ClearProbeCache()";
            var cleanResult = EvaluateWithThreadSlippingIfNecessary(expression);
            if (cleanResult is InvalidDataValue || cleanResult.RepresentsThrownException)
            {
                IDataValue member = cleanResult?.GetMemberForComparison("StackTrace");
                string warning = "Failed to clean debugee cache \r\n" +
                    $"when evaluating: {expression}. \r\n{member}";
                Logger.SolvaVex.Warn(warning);
                return;
            }
            _needToCleanDebugee = false;
        }

        /// <summary>
        /// Evaluates first with the third argument false and repeats with it true only when the
        /// evaluator answers with RequiresAllThreadsToRunValue; any other result, failures
        /// included, is returned unchanged.
        /// </summary>
        private static IDataValue EvaluateWithThreadSlippingIfNecessary(string expressionText)
        {
            var eval = new VsSDKExpressionEvaluator();
            var result = eval.EvaluateExpression(expressionText, 10000, false, false, false);
            if (result is RequiresAllThreadsToRunValue)
            {
                result = eval.EvaluateExpression(expressionText, 10000, true, false, false);
            }
            return result;
        }

        /// <summary>
        /// Yields nothing for an invocation that is not registered, whereas GetFlowTracer indexes
        /// the map and throws in that case.
        /// </summary>
        public IEnumerable<FluentPart> GetPartsByInvocation(InvocationExpressionSyntax fluentInvocation)
        {
            return _invocationToPartsContainersMapping.Where(p => p.Key == fluentInvocation).SelectMany(p => p.Value.Parts);
        }

        /// <summary>
        /// Per-invocation bucket holding the flow tracer node, the parts keyed by their end-of-node
        /// target, and the lazily built analyzer shared by all of its parts.
        /// </summary>
        private class InvocationPartsContainer
        {
            private readonly SyntaxNode _flowTracerNode;

            public InvocationPartsContainer(SyntaxNode flowTracerNode)
            {
                _flowTracerNode = flowTracerNode;
            }

            public SyntaxNode FlowTracerNode => _flowTracerNode;

            private readonly Dictionary<VisualizationTarget, FluentPart> _visualizationTargetToParts = new Dictionary<VisualizationTarget, FluentPart>();

            /// <summary>
            /// Order follows the dictionary's enumeration, not OperationIndex; the range refreshes
            /// filter by index instead of relying on this order.
            /// </summary>
            public IEnumerable<FluentPart> Parts => _visualizationTargetToParts.Values;

            public FlowGraphAnalyzer LinqGraphAnalyzer { get; set; }

            /// <summary>
            /// Dictionary.Add throws on an equal key, so each part of one invocation needs a
            /// distinct PartVisualizationTargetWithEndTextSpan.
            /// </summary>
            public void AddPart(FluentPart fluentPart)
            {
                _visualizationTargetToParts.Add(fluentPart.PartVisualizationTargetWithEndTextSpan, fluentPart);
            }
        }

        private FluentPart _selectedPart;
        private FluentPart _highlightedPartChanged;
        private FluentPart _pinnedPart;

        /// <summary>
        /// Indexes the map directly, so the invocation must have been registered since the last
        /// ClearAll or KeyNotFoundException is thrown.
        /// </summary>
        public SyntaxNode GetFlowTracer(InvocationExpressionSyntax fluentInvocation)
        {
            return _invocationToPartsContainersMapping[fluentInvocation].FlowTracerNode;
        }

        /// <summary>
        /// Order matters: the debuggee cleanup runs first while the flag is still set, then the
        /// evaluator's cache and all registrations are dropped. Setting SelectedPart to null
        /// deactivates the state and clears the range flags if something was selected. The two
        /// query maps are nulled, so both must be set again before the next SetInvocationParts.
        /// </summary>
        public void ClearAll()
        {
            if (_needToCleanDebugee)
            {
                CleanDebugeeData();
            }
            _injector.ClearCache();
            _invocationToPartsContainersMapping.Clear();
            _usedNodesForParts.Clear();
            SelectedPart = null;
            FluentToOriginalQueryMap = null;
            FluentLambdaToOriginalNodeMap = null;
            PartialResultsWindowShownOnce = false;

        }

        /// <summary>
        /// Flags every part of the pinned part's query whose index lies between the two ends
        /// inclusive, in either direction. Pinned 4 and hovered 1 give start 1 and end 4, so
        /// indexes 1 through 4 are flagged. All flags are cleared first, nothing is flagged if
        /// either end is missing, and a hovered part from another query still bounds the range
        /// within the pinned query.
        /// </summary>
        private void RefreshHighlightedFromHoveredToPinned()
        {
            Parts.ForEach(p => p.IsHighlightedFromHoveredToPinned = false);

            if (PinnedPart == null || HighlightedPart == null)
                return;

            int pinned = PinnedPart.OperationIndex;
            int hovered = HighlightedPart.OperationIndex;

            int start = Math.Min(pinned, hovered);
            int end = Math.Max(pinned, hovered);

            foreach (var part in Parts.Where(p => p.EntireLinqQuery == PinnedPart.EntireLinqQuery && p.OperationIndex >= start && p.OperationIndex <= end))
            {
                part.IsHighlightedFromHoveredToPinned = true;
            }
        }

        /// <summary>
        /// Same range rule with the selected part as the second end, setting
        /// IsPartFromSelectedToPinned instead.
        /// </summary>
        private void RefreshPartsFromSelectedToPinned()
        {
            Parts.ForEach(p => p.IsPartFromSelectedToPinned = false);

            if (PinnedPart == null || SelectedPart == null)
                return;

            int pinned = PinnedPart.OperationIndex;
            int hovered = SelectedPart.OperationIndex;

            int start = Math.Min(pinned, hovered);
            int end = Math.Max(pinned, hovered);

            foreach (var part in Parts.Where(p => p.EntireLinqQuery == PinnedPart.EntireLinqQuery && p.OperationIndex >= start && p.OperationIndex <= end))
            {
                part.IsPartFromSelectedToPinned = true;
            }
        }

        /// <summary>
        /// True when any registered part, in any query, reports SelectedIndexThrowException; false
        /// when no parts are registered.
        /// </summary>
        public bool IsShowingExceptionOverNode(SyntaxNode syntaxNode)
        {
            return Parts?.Any(p => p.SelectedIndexThrowException) ?? false;
        }
    }
}
