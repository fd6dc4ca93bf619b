/*
 * Drives LINQ debugging for the statement the debugger will run next. On each break it finds the
 * LINQ chains in that statement and rewrites them into fluent invocations, converting query
 * comprehension and IQueryable forms along the way. It records those invocations in the shared
 * FluentPartState and starts one InvocationPartsEvaluator per invocation; each evaluator asks the
 * debuggee for trace data and writes item counts and exception data into the parts. Selecting a
 * part or an item index then pushes index positions forward and backward through neighbouring
 * parts using the graph analyzer, recomputes reachability and exception state, and refreshes
 * colorizers and code annotations. ClearAll resets every piece of this state before each new
 * update and before each stepping, running or stop command.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
// using DebuggerShared.Pro.Services; (no source declares it; nothing is taken from it)
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters; // the query rewriters' namespace (it named SolvaVex.DebuggerShared.Pro…)
// using SolvaVex.DebuggerShared.Services; using SolvaVex.DebuggerShared.Services.JittedCodeEvaluator; (no source declares
// them: JittedCodeEvaluator and ProbeInjector are SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator's, imported below)
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Colorizers;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Hover;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.CodeAnnotations;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExceptions;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.Threading;
using SolvaVex.Infrastructure.Common.UI.Controls.Toast;
using SolvaVex.Infrastructure.Common.UI.VSEnvironmentColor;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.StatementVisualization;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Services.VsServices;
using P_F_A;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// CreationPolicy.Shared makes the container hand every importer the same instance, so the
    /// fields below act as one session-wide state that every caller reads and changes.
    /// </summary>
    [Export(typeof(SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services.IFluentExpressionOrchestrator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class FluentExpressionOrchestrator : SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services.IFluentExpressionOrchestrator
    {
        /// <summary>
        /// Message used when the probe failed to load with a BadImageFormatException. It is written
        /// into every part as an evaluation error and is also shown as a toast when the user tries
        /// to select a part.
        /// </summary>
        private static readonly string _linqFeatureIsNotSupportedForProjectWithTargetFrameworkAndAboveTextMessage =
            $"LINQ debugging is only available on .NET Framework 4.0 and above and .NET Core 2.0 and above";
        /// <summary>
        /// Error text given to the evaluator of any invocation whose span does not intersect the
        /// statement the debugger will execute next.
        /// </summary>
        private static readonly string _linqDebuggingIsOnlyAvailableOnYellowLine = "Run to this line in order to debug LINQ query.";

        /// <summary>
        /// Null until LoadProbe completes or fails, then true on success and false on any failure.
        /// While it is null, the unsupported-framework checks in UpdatePartsCountersAsync and
        /// UpdateSelectedPart do not match.
        /// </summary>
        private bool? _succeedLoadingProb;
        /// <summary>
        /// Set to true only after a BadImageFormatException and reset to null after any other load
        /// failure. Only the combination of false here and false in _succeedLoadingProb selects the
        /// unsupported-framework message.
        /// </summary>
        private bool? _tryToLoadLinqProbInFrameworkUnder40;

        private readonly DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod.PredictOrchestrator _predictOrchestrator;
        private readonly ProbeInjector _probeInjector;
        private readonly SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.JittedCodeEvaluator _injector;
        private readonly FluentPartState _fluentPartState;
        private readonly FlowExecutionService _flowExecutionService;
        private readonly FluentPartDataTipSharedState _fluentPartDataTipSharedState;
        private readonly IFluentExceptionAnnotator _fluentExceptionAnnotator;
        private readonly FluentExpressionCodeAnnotationService _codeAnnotationService;
        private readonly IFluentColorizer _fluentColorizer;
        private readonly IHighlightColorizer _highlightColorizer;
        private readonly CompleteExpressionViewModelRepository _compleatExpressionViewModelRepository;
        private readonly DebuggerShared.Hud.ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;

        /// <summary>
        /// Recreated in every SetSyntaxNodeMapping call. It links nodes of the rewritten trees back
        /// to the user's original nodes, is handed to the query comprehension rewriter, and locates
        /// a node's counterpart after the tree has been replaced again.
        /// </summary>
        private MappingToOriginalNodes _mappingToOriginal;

        /// <summary>
        /// Maps for the LINQ expression currently being processed. They are reset to null for each
        /// expression, filled by the comprehension rewriter, and possibly replaced by the
        /// IQueryable rewriter's maps. They are then merged into the accumulated maps held by
        /// FluentPartState.
        /// </summary>
        private Dictionary<SyntaxNode, NodeInfo> _currentFluentToOriginalQueryMap;
        private Dictionary<SyntaxNode, NodeInfo> _currentFluentLambdaToOriginalNodeMap;
        
        /// <summary>
        /// Read as a bool at the top of the public selection and index methods, which return at
        /// once when it is false. Those methods run their work inside a ToggleIfDefault using
        /// block. As a result, calls that arrive while that work is in progress are ignored instead
        /// of nesting a second update.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = true;
        /// <summary>
        /// Starts false and is toggled by the same using-block pattern while a selection is being
        /// applied. UpdatingSelectedPart exposes it so that other components can tell a selection
        /// change is in progress.
        /// </summary>
        private readonly DisposableBooleanFlag _updatingSelectedPartFlag = false;
        /// <summary>
        /// Holds one evaluator per fluent invocation, filled in UpdatePartsCountersAsync.
        /// Dictionary.Add throws on a duplicate key, so ClearAll must empty this map before
        /// invocations are registered again. UpdateInternal therefore calls ClearAll first.
        /// </summary>
        private readonly Dictionary<InvocationExpressionSyntax, InvocationPartsEvaluator> _invocationToEvaluatorsMapping = new Dictionary<InvocationExpressionSyntax, InvocationPartsEvaluator>();

        [ImportingConstructor]
        public FluentExpressionOrchestrator(
            DebuggerShared.Hud.ExpressionValuesObtainerFactory expressionValuesObtainerFactory,
            SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.JittedCodeEvaluator injector,
            FluentPartState fluentPartState,
            FlowExecutionService flowExecutionService,
            FluentPartDataTipSharedState fluentPartDataTipSharedState,
            IFluentExceptionAnnotator fluentExceptionAnnotator,
            FluentExpressionCodeAnnotationService codeAnnotationService,
            IFluentColorizer fluentColorizer,
            IHighlightColorizer highlightColorizer,
            ProbeInjector probeInjector,
            CompleteExpressionViewModelRepository compleatExpressionViewModelRepository,
            PredictOrchestrator predictOrchestrator)
        {
            // Failures here are logged without UI, so the shared instance still gets created. If
            // subscribing to the commands fails, the object simply has no command hooks.
            try
            {
                _predictOrchestrator = predictOrchestrator;
                _probeInjector = probeInjector;
                _expressionValuesObtainerFactory = expressionValuesObtainerFactory;
                _injector = injector;
                _fluentPartState = fluentPartState;
                _flowExecutionService = flowExecutionService;
                _fluentPartDataTipSharedState = fluentPartDataTipSharedState;
                _fluentExceptionAnnotator = fluentExceptionAnnotator;
                _codeAnnotationService = codeAnnotationService;
                _fluentColorizer = fluentColorizer;
                _highlightColorizer = highlightColorizer;
                _compleatExpressionViewModelRepository = compleatExpressionViewModelRepository;
                // Because the part is shared, this constructor runs once per container, so each
                // command gets one subscription to BeforeDebuggingCommand.
                RegisterBeforeCommandExecutedBindings();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Attaches the same handler to six commands: step over, step into, start debugging, run to
        /// cursor, set next statement and stop debugging. Each of these moves or ends execution, so
        /// results computed for the current break line would no longer match the debuggee.
        /// </summary>
        private void RegisterBeforeCommandExecutedBindings()
        {
            var cmdStepOver = VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStepOver);
            cmdStepOver.BeforeCommandExecuted += BeforeDebuggingCommand;

            var cmdStepInto = VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStepInto);
            cmdStepInto.BeforeCommandExecuted += BeforeDebuggingCommand;

            var cmdStartDebugging = VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStartDebugging);
            cmdStartDebugging.BeforeCommandExecuted += BeforeDebuggingCommand;

            var cmdRunToCursor = VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdRunToCursor);
            cmdRunToCursor.BeforeCommandExecuted += BeforeDebuggingCommand;

            var cmdSetNextStatement = VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdSetNextStatement);
            cmdSetNextStatement.BeforeCommandExecuted += BeforeDebuggingCommand;

            var cmdStopDebugging = VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStopDebugging);
            cmdStopDebugging.BeforeCommandExecuted += BeforeDebuggingCommand;
        }

        /// <summary>
        /// Everything is cleared before the command runs, so parts, annotations and pending
        /// evaluations from the old break do not remain on screen. The next break rebuilds them
        /// through Update.
        /// </summary>
        private void BeforeDebuggingCommand(object sender, BeforeCommandExecutionEventArg e)
        {
            ClearAll();
        }

        /// <summary>
        /// Relies on the flag's implicit conversion to bool; it is true only while a
        /// ToggleIfDefault block on _updatingSelectedPartFlag is active.
        /// </summary>
        public bool UpdatingSelectedPart => _updatingSelectedPartFlag;

        #region Update, Init and Setting Syntax Node

        /// <summary>
        /// Entry point for each debugger break. Invalid parse data still clears everything, so a
        /// break on a line without a syntax tree, semantic model or next statement leaves no stale
        /// parts behind.
        /// </summary>
        public void Update(DebuggerBreakParseData parseData)
        {
            if (!IsDebuggerBreakParseDataValid(parseData))
            {
                ClearAll();
                return;
            }
            UpdateInternal(parseData);
        }

        /// <summary>
        /// All three values are required. A null parseData also yields false, because the
        /// null-conditional access makes the first test true.
        /// </summary>
        private bool IsDebuggerBreakParseDataValid(DebuggerBreakParseData parseData)
        {
            if (parseData?.SyntaxTree == null ||
                parseData.SemanticModel == null ||
                parseData.NextStatementToExecute == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Order matters here. ClearAll disposes the previous evaluators and empties the evaluator
        /// map, SetSyntaxNodeMapping then fills FluentInvocations, and the method stops early when
        /// there are none, so the probe is only loaded for lines that contain LINQ.
        /// </summary>
        private void UpdateInternal(DebuggerBreakParseData parseData)
        {
            ClearAll();
            SetSyntaxNodeMapping(parseData.NextStatementToExecute, parseData.SemanticModel);
            if (!_fluentPartState.FluentInvocations.Any())
            {
                return;
            }

            //
            // Load Prob
            //
            LoadProbe();

            // The Task returned by LoadProbe is not awaited, so evaluators are created while
            // loading may still be in progress. The probe flags read by UpdatePartsCountersAsync
            // hold whatever value has been set by that moment.
            UpdatePartsCountersAsync(parseData);
        }
        
        /// <summary>
        /// Loads the probe and protobuf assemblies through ProbeInjector, using the path Consts
        /// gives for this class's assembly. Every exception is caught and recorded in the two
        /// flags, so the returned Task does not fault.
        /// </summary>
        private async Task LoadProbe()
        {
            try
            {
                await _probeInjector.LoadProbeAndProtobuf(Consts.GetAssemblyPathByType(typeof(FluentExpressionOrchestrator)));
                _succeedLoadingProb = true;
            }
            catch (BadImageFormatException bif)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to load Prob dll, try to use linq feature with target framework under 4.0", bif);
                _succeedLoadingProb = false;
                // A BadImageFormatException is the one case treated as a project targeting a
                // framework below 4.0. It makes both parts and selection attempts report the
                // unsupported-framework message.
                _tryToLoadLinqProbInFrameworkUnder40 = true;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to load Prob dll", e);
                _succeedLoadingProb = false;
                // Other load failures clear the under-4.0 flag, so the unsupported-framework
                // message is not chosen and evaluation proceeds on the normal path.
                _tryToLoadLinqProbInFrameworkUnder40 = null;
            }
        }

        /// <summary>
        /// The next statement is first swapped for the node returned by MapNodesToOriginalNodes,
        /// and the compilation is rebuilt to get a matching semantic model. Then, for each LINQ
        /// expression found, the node is located in the current tree and rewritten to fluent form,
        /// and its maps are merged and its invocation collected. Every rewrite replaces the tree
        /// again, so a second loop looks each collected invocation up once more in the final tree
        /// before registering it.
        /// </summary>
        private void SetSyntaxNodeMapping(SyntaxNode nextSyntaxNode, SemanticModel semanticModel)
        {
            //If the LINQ expression is part of a return statement or variable declaration, 
            //we need to dig into that node first and access its child, to prevent scenarios
            //where we might accidentally process other expression that appear in the line 
            //of the node
            var linqExpression = GetLinqExpression(nextSyntaxNode);

            // A fresh mapping is created each time. The node it returns replaces nextSyntaxNode in
            // the original tree.
            _mappingToOriginal = new MappingToOriginalNodes();
            var mapSyntaxNodeToOriginalNodes = _mappingToOriginal.MapNodesToOriginalNodes(nextSyntaxNode);
            // From here on, nextSyntaxNode and FluentPartState.SemanticModel refer to the updated
            // tree. All later lookups search that model's root.
            var updatedNodeAndModel = GeUpdatedNodeAndModel(nextSyntaxNode, mapSyntaxNodeToOriginalNodes, semanticModel);
            var updatedNode = updatedNodeAndModel.Item1;
            var updatedModel = updatedNodeAndModel.Item2;
            nextSyntaxNode = updatedNode;
            _fluentPartState.SemanticModel = updatedModel;

            IEnumerable<SyntaxNode> linqExpressions;
            // For query syntax, the first QueryExpressionSyntax is taken. If its nearest
            // non-parenthesis ancestor is an invocation, as in a parenthesized query followed by
            // .ToList(), the whole invocation is processed so the trailing calls belong to the
            // same chain. Otherwise the query alone is processed.
            if (nextSyntaxNode.IsQueryComprehensionSyntax())
            {
                var queryExpressionSyntax = nextSyntaxNode.DescendantNodesAndSelf().OfType<QueryExpressionSyntax>().First();
                var invocationSyntax = queryExpressionSyntax.FirstAncestorSkipParenthesized() as InvocationExpressionSyntax;
                if (invocationSyntax != null)
                    linqExpressions = invocationSyntax.Enumerate();
                else
                    linqExpressions = queryExpressionSyntax.Enumerate();
            }
            else
            {
                // Any other statement is searched for the outermost invocations and the LINQ
                // chains reachable from them.
                linqExpressions = FindReachableTopmostLinqExpressions(nextSyntaxNode);
            }

            var invocationExpressionSyntaxes = new List<InvocationExpressionSyntax>();
            // This value is overwritten on every loop pass. The registration loop below passes the
            // value from the last expression processed to every invocation.
            var isIQueryableSyntax = false;
            foreach (var node in linqExpressions)
            {
                // Each earlier rewrite replaced the syntax tree, so the node from the enumeration
                // above is looked up by its annotation in the current model's root before it is
                // rewritten.
                SyntaxNode matchForFluentExpressionOrApplicableRaw = _mappingToOriginal.FindSameAnnotationNodeInNewParent(node, _fluentPartState.SemanticModel.SyntaxTree.GetRoot());
                // The scratch maps are reset so that an expression needing no rewrite contributes
                // null maps, not the maps left over from the previous expression.
                _currentFluentToOriginalQueryMap = null;
                _currentFluentLambdaToOriginalNodeMap = null;
                var GetFluentNode = SetFluentStateAndGetExpressionAsFluentSyntax(matchForFluentExpressionOrApplicableRaw);
                // Runs after the comprehension rewrite, so an IQueryable query written in
                // comprehension syntax passes through both rewriters and their maps chain
                // together.
                GetFluentNode = TransformIQueryableToIEnumerable(GetFluentNode, out isIQueryableSyntax);

                // Merges this expression's maps into the accumulated maps held by the shared
                // state. The lambda map is merged with an extra true argument.
                _fluentPartState.FluentToOriginalQueryMap = _mappingToOriginal.UpdateOrCreateNodeInfoMappingToOriginalNodes(GetFluentNode,_fluentPartState.FluentToOriginalQueryMap, _currentFluentToOriginalQueryMap);
                _fluentPartState.FluentLambdaToOriginalNodeMap = _mappingToOriginal.UpdateOrCreateNodeInfoMappingToOriginalNodes(GetFluentNode,_fluentPartState.FluentLambdaToOriginalNodeMap, _currentFluentLambdaToOriginalNodeMap, true);

                // Only results that are invocations once parentheses are removed are kept; any
                // other rewritten result produces no parts.
                var invocationExpressionSyntax = GetFluentNode.UnwrapParenthesis() as InvocationExpressionSyntax;
                if (invocationExpressionSyntax != null)
                {
                    invocationExpressionSyntaxes.Add(invocationExpressionSyntax);
                }
            }

            foreach (var invocationExpressionSyntax in invocationExpressionSyntaxes)
            {
                // Invocations collected in the first loop may belong to trees replaced by later
                // rewrites, so each one is located again by annotation in the final tree.
                var flowTracer = _mappingToOriginal.FindSameAnnotationNodeInNewParent(invocationExpressionSyntax, _fluentPartState.SemanticModel.SyntaxTree.GetRoot())
                    as InvocationExpressionSyntax;
                if (flowTracer == null)
                {
                    // Fallback used when the direct lookup gives no invocation: the initially
                    // mapped parent is located in the final tree, and its descendants are searched
                    // for a node equivalent to the collected invocation.
                    flowTracer = _mappingToOriginal.FindSameAnnotationNodeInNewParent(_mappingToOriginal.InitialParentAfterMapping, _fluentPartState.SemanticModel.SyntaxTree.GetRoot())
                        .FindEquivalentNodesInDescendantsOrSelf(invocationExpressionSyntax) as InvocationExpressionSyntax;
                }

                // Parts start with no exception flag; exception data arrives later from the
                // evaluator's trace results.
                _fluentPartState.SetInvocationParts(flowTracer, linqExpression, invocationThrowException: false, isIQueryableSyntax: isIQueryableSyntax);
            }
        }

        /// <summary>
        /// Takes every invocation under the node, keeps only those not contained in another
        /// invocation's span, and asks TopMostLinqExpressionFinder for the LINQ chains inside each
        /// one. For example, in Foo(items.Where(p).ToList()) only the Foo call is passed in, and
        /// the finder locates the chain inside its arguments.
        /// </summary>
        private IEnumerable<SyntaxNode> FindReachableTopmostLinqExpressions(SyntaxNode updatedNode)
        {
            var invocationExpressionCollection = updatedNode.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>();
            var nodesWithTopmostSpans = GetNodesWithTopmostSpans(invocationExpressionCollection);
            var topMostLinqExpressionFinder = new TopMostLinqExpressionFinder();
            List<SyntaxNode> topMostLinqExpressions = new List<SyntaxNode>();
            foreach (var nodeWithTopmostSpan in nodesWithTopmostSpans)
            {
                topMostLinqExpressions.AddRange(topMostLinqExpressionFinder.FindTopMostLinqExpressions(nodeWithTopmostSpan, _fluentPartState.SemanticModel));
            }
            return topMostLinqExpressions;
        }

        /// <summary>
        /// For a variable declarator, the initializer's value is used. For a return statement, the
        /// returned expression is used. Any other node is kept as is. The result is always stripped
        /// of surrounding parentheses.
        /// </summary>
        private SyntaxNode GetLinqExpression(SyntaxNode node)
        {
            var linqExpression = node;

            var variableDeclaratorSyntax = node as VariableDeclaratorSyntax;
            if (variableDeclaratorSyntax != null)
            {
                linqExpression = variableDeclaratorSyntax.Initializer.Value;
            }

            var returnStatementSyntax = node as ReturnStatementSyntax;
            if (returnStatementSyntax != null)
            {
                linqExpression = returnStatementSyntax.Expression;
            }

            return linqExpression.UnwrapParenthesis();
        }

        /// <summary>
        /// Replaces originalNode with newNode in its tree and swaps the new tree into the
        /// compilation. The helpers receive the node and the compilation by ref and may reassign
        /// them. That is why the node returned here, not the argument passed in, must be used
        /// against the new semantic model.
        /// </summary>
        private (SyntaxNode, SemanticModel) GeUpdatedNodeAndModel(SyntaxNode originalNode, SyntaxNode newNode, SemanticModel originalSemanticModel)
        {
            var originalTree = originalNode.SyntaxTree;
            var originalCompilation = originalSemanticModel.Compilation;
            var updatedTree = originalTree.ReplaceNode(originalNode, ref newNode)
                .UpdateCompilation(originalTree, ref originalCompilation);
            var updatedModel = originalCompilation.GetSemanticModel(updatedTree);
            return (newNode, updatedModel);
        }

        /// <summary>
        /// Non-comprehension nodes are returned untouched and leave the scratch maps null. A
        /// comprehension is visited by QueryComprehensionToFluentRewriter, its fluent result
        /// replaces it in the tree, and the compilation and state model are rebuilt. The rewriter's
        /// two maps then become the scratch maps for this expression.
        /// </summary>
        private SyntaxNode SetFluentStateAndGetExpressionAsFluentSyntax(SyntaxNode node)
        {
            SyntaxNode currentSyntaxNode;


            if (!node.IsQueryComprehensionSyntax())
            {
                currentSyntaxNode = node;
            }
            else
            {
                var rewriteQueryComprehension = new QueryComprehensionToFluentRewriter(_fluentPartState.SemanticModel, _mappingToOriginal);
                var originalSemanticModel = _fluentPartState.SemanticModel;
                var originalTree = node.SyntaxTree;
                var originalCompilation = originalSemanticModel.Compilation;
                var queryFluentNode = rewriteQueryComprehension.Visit(node);
                var updatedTree = originalTree.ReplaceNode(node, ref queryFluentNode).UpdateCompilation(originalTree, ref originalCompilation);
                _fluentPartState.SemanticModel = originalCompilation.GetSemanticModel(updatedTree);
                _currentFluentToOriginalQueryMap = rewriteQueryComprehension.FluentToComprehensionMap;
                _currentFluentLambdaToOriginalNodeMap = rewriteQueryComprehension.FluentLambdaToComprehensionNodeMap;
                currentSyntaxNode = queryFluentNode;
            }


            return currentSyntaxNode;
        }

        /// <summary>
        /// When the rewriter reports no rewrite is needed, the node, the flag and the scratch maps
        /// are left unchanged. Otherwise the current scratch maps are passed in, so mappings built
        /// by an earlier comprehension rewrite are carried through. The tree and model are rebuilt
        /// around the rewritten node, and the rewriter's resulting maps replace the scratch maps.
        /// </summary>
        private SyntaxNode TransformIQueryableToIEnumerable(SyntaxNode node, out bool isIQueryableSyntax)
        {
            var originalSemanticModel = _fluentPartState.SemanticModel;
            var iQueryableToIEnumerableRewriter = new IQueryableToIEnumerableRewriter(originalSemanticModel);
            if (!iQueryableToIEnumerableRewriter.IsRewriteRequired(node))
            {
                isIQueryableSyntax = false;
                return node;
            }

            var originalTree = node.SyntaxTree;
            var originalCompilation = originalSemanticModel.Compilation;
            var rewritten = iQueryableToIEnumerableRewriter.Rewrite(node, _currentFluentToOriginalQueryMap, _currentFluentLambdaToOriginalNodeMap);
            var updatedTree = originalTree.ReplaceNode(node, ref rewritten).UpdateCompilation(originalTree, ref originalCompilation);
            _fluentPartState.SemanticModel = originalCompilation.GetSemanticModel(updatedTree);
            _currentFluentToOriginalQueryMap = iQueryableToIEnumerableRewriter.FluentToComprehensionMap;
            _currentFluentLambdaToOriginalNodeMap = iQueryableToIEnumerableRewriter.FluentLambdaToComprehensionNodeMap;
            isIQueryableSyntax = true;

            return rewritten;
        }
        #endregion

        #region Calculate All Fluent Parts Indexes
        /// <summary>
        /// Keeps each invocation whose span lies inside no unevaluated node. For an unevaluated
        /// span 10–40, an invocation spanning 15–20 is dropped, while one spanning 5–12 is kept
        /// because it is not fully contained.
        /// </summary>
        private static IEnumerable<SyntaxNode> GetReachableInvocationsUsingValuePrecognitionAnalysis(IEnumerable<SyntaxNode> unevaluatedNodes,
            IEnumerable<SyntaxNode> invocationExpressionCollection)
        {
            return invocationExpressionCollection.Where(i => !unevaluatedNodes.Any(uen => uen.Span.Contains(i.Span)));
        }

        /// <summary>
        /// Keeps the nodes that no other node in the set contains. The check compares every pair,
        /// so the cost grows with the square of the count. With spans 0–30 and 5–12, only the 0–30
        /// node remains.
        /// </summary>
        private List<SyntaxNode> GetNodesWithTopmostSpans(IEnumerable<SyntaxNode> nodes)
        {
            return nodes.Where(expr => !nodes.Any(inner => inner != expr && inner.Span.Contains(expr.Span))).ToList();
        }

        /// <summary>
        /// Walks the list from its last element backwards and adds an expression only when the most
        /// recently added one does not contain its full span. For the list [inner 5–12, outer
        /// 0–30], outer is added first and inner is skipped. An empty list gives an empty result,
        /// and a single-item list is returned as is.
        /// </summary>
        private IEnumerable<InvocationExpressionSyntax> GetTopMostExpression(IList<InvocationExpressionSyntax> expressions)
        {
            var mostTop = new List<InvocationExpressionSyntax>();

            if (expressions.Count == 0)
            {
                return Enumerable.Empty<InvocationExpressionSyntax>();
            }

            if (expressions.Count == 1)
            {
                return expressions;
            }

            var previous = expressions[expressions.Count - 1];
            mostTop.Add(previous);

            foreach (var invocationExpressionSyntax in expressions.Reverse().Skip(1))
            {
                if (!previous.FullSpan.Contains(invocationExpressionSyntax.FullSpan))
                {
                    previous = invocationExpressionSyntax;
                    mostTop.Add(previous);
                }
            }

            return mostTop;
        }
        #endregion

        #region Update Parts  

        /// <summary>
        /// Picks one evaluator per invocation. A probe that failed with a bad image gives a fixed
        /// unsupported-framework error. An invocation whose span does not intersect the next
        /// statement gets the yellow-line message. Every other invocation gets a real evaluator
        /// built on its flow tracer and its parts. Every evaluator is started immediately.
        /// </summary>
        private void UpdatePartsCountersAsync(DebuggerBreakParseData parseData)
        {
            foreach (var invocation in _fluentPartState.FluentInvocations)
            {
                var flowTracer = _fluentPartState.GetFlowTracer(invocation);

                InvocationPartsEvaluator evaluator = null;
                if (_succeedLoadingProb == false && _tryToLoadLinqProbInFrameworkUnder40 == true)
                {
                    evaluator = GetErrorInvocationPartsEvaluator(flowTracer, invocation, _linqFeatureIsNotSupportedForProjectWithTargetFrameworkAndAboveTextMessage);
                }
                else if (!parseData.NextStatementToExecute.Span.IntersectsWith(invocation.Span))
                {
                    evaluator = GetErrorInvocationPartsEvaluator(flowTracer, invocation, _linqDebuggingIsOnlyAvailableOnYellowLine);
                }
                else
                {
                    evaluator = new InvocationPartsEvaluator(
                        flowTracer,
                        _expressionValuesObtainerFactory,
                        _fluentExceptionAnnotator,
                        _compleatExpressionViewModelRepository,
                        _fluentPartState.GetPartsByInvocation(invocation));
                }
                // Registered before Evaluate runs, so ClearAll can dispose the evaluator even if
                // evaluation is still pending.
                _invocationToEvaluatorsMapping.Add(invocation, evaluator);
                // Evaluate only starts the request; parts are updated later, when the debuggee's
                // value arrives through the obtainer's event.
                evaluator.Evaluate(parseData.ParsedFilePath);
            }
        }

        /// <summary>
        /// Same as a real evaluator, but with an error message. Evaluate then writes that message
        /// into every part and never queries the debuggee.
        /// </summary>
        private InvocationPartsEvaluator GetErrorInvocationPartsEvaluator(SyntaxNode flowTracer,
            InvocationExpressionSyntax fluentInvocation, string errorMessage)
        {
            return new InvocationPartsEvaluator(flowTracer,
                _expressionValuesObtainerFactory,
                _fluentExceptionAnnotator,
                _compleatExpressionViewModelRepository,
                _fluentPartState.GetPartsByInvocation(fluentInvocation),
                errorMessage);
        }
        #endregion

        #region Part Selection

        /// <summary>
        /// Checks run in order. Calls are ignored while changes are muted. Prediction is enabled
        /// only when deselecting. An unsupported-framework probe shows a toast. A null part clears
        /// the selection. An errored part, unless it comes from transformed or IQueryable syntax,
        /// shows its message as a toast. Reselecting the current part does nothing. Only a part the
        /// graph can describe is finally applied.
        /// </summary>
        public void UpdateSelectedPart(FluentPart partToSelect)
        {
            if (!_listenToChanges)
                return;

            // Set before the guards below, so prediction is turned off whenever a non-null part is
            // requested, even if a toast ends the selection.
            _predictOrchestrator.IsPredictEnabled = partToSelect == null;

            using (_updatingSelectedPartFlag.ToggleIfDefault())
            {
                using (_listenToChanges.ToggleIfDefault())
                {
                    //
                    // No Prob
                    //
                    if (_succeedLoadingProb == false && _tryToLoadLinqProbInFrameworkUnder40 == true)
                    {
                        ToastManager.Toast(_linqFeatureIsNotSupportedForProjectWithTargetFrameworkAndAboveTextMessage, partToSelect);
                        return;
                    }

                    if (partToSelect == null)
                    {
                        // Clearing the selection also resets the locations of all parts and
                        // refreshes colorizers and code annotations through ClearCodeAnnotation.
                        _fluentPartState.SelectedPart = null;
                        ClearCodeAnnotation();
                        return;
                    }

                    if (partToSelect.Evaluation.EvaluationType == FluentPartEvaluationType.Error && !partToSelect.IsTransformedSyntax && !partToSelect.IsIQueryableSyntax)
                    {
                        ToastManager.Toast(partToSelect.Evaluation.Message, partToSelect);
                        return;
                    }

                    // Uses Equals, so selecting the already selected part keeps its current
                    // indexes instead of recomputing them.
                    if (partToSelect.Equals(_fluentPartState.SelectedPart))
                    {
                        return;
                    }

                    // With a graph, the part must have an operator behavior at its OperationIndex.
                    // Without a graph, a part is accepted only when nothing is selected yet.
                    bool shouldCenterOnNodes = CanSetDifferentNotNullPart(partToSelect);
                    if (shouldCenterOnNodes)
                    {
                        SetDifferentNotNullPart(partToSelect);
                    }
                }
            }
        }

        /// <summary>
        /// For example, if the graph exists but has no behavior for operation 3, a part with
        /// OperationIndex 3 is rejected and the selection stays unchanged.
        /// </summary>
        private bool CanSetDifferentNotNullPart(FluentPart partToSelect)
        {
            var graphAnalyzer = _fluentPartState.GetOrCeateSpecificLinqGraphAnalyzer(partToSelect);
            if (graphAnalyzer != null && graphAnalyzer.Graph != null)
            {
                return graphAnalyzer.Graph.GetOperatorBehavior(partToSelect.OperationIndex) != null;
            }

            if (_fluentPartState.SelectedPart != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works out the source and destination indexes for the newly selected part, stores it as
        /// SelectedPart, and then resolves node identifiers through the graph. The chosen path
        /// either restores remembered indexes, jumps to the item where an exception occurred, or
        /// defaults to the first produced item.
        /// </summary>
        private void SetDifferentNotNullPart(FluentPart newPart)
        {
            // sourceIndex starts at 0 rather than null. The multi-part path that sets only
            // destinationIndex leaves it at 0, which counts as having a value in the restore check
            // further down.
            int? sourceIndex = 0;
            int? destinationIndex = null;
            NodeIdentifier selectedNodeIdentifier = null;
            var resetSelection = false;

            // When a pinned part differs from the current selection, the item selected in the
            // result trees is carried over. Example: pinned part 2, current part 4, new part 5, so
            // the current part is later than the pinned one and the new sourceIndex is the source
            // tree's selected index. For new part 1, that same value becomes destinationIndex. If
            // the current part were 1, the destination tree's index would be used instead.
            if (IsMultiPartScenario())
            {
                var fluentExpressionResultsViewModel = VisualStudioServices.ComponentModel.GetService<FluentExpressionResultsViewModel>();
                WatchTree sourceTreeViewModel = fluentExpressionResultsViewModel.SourceTreeViewModel;
                WatchTree destinationTreeViewModel = fluentExpressionResultsViewModel.DestinationTreeViewModel;
                IEnumerable<WatchTreeNode> selectedSourceNodes = sourceTreeViewModel.SelectedTreeNodes;
                var watchTreeNodes = destinationTreeViewModel.SelectedTreeNodes;

                // IndexWithinRoot of the first selected tree node; null when nothing is selected
                // or the node is not an ExpressionTreeNode.
                int? currentSourceIndex = (selectedSourceNodes.FirstOrDefault() as ExpressionTreeNode)?.IndexWithinRoot;
                int? currentDestinationIndex = (watchTreeNodes.FirstOrDefault() as ExpressionTreeNode)?.IndexWithinRoot;
                int currentPartIndex = _fluentPartState.SelectedPart.OperationIndex;
                int partToSelectIndex = newPart.OperationIndex;
                int pinnedPartIndex = _fluentPartState.PinnedPart.OperationIndex;

                // In multi-part mode the pinned part's node identifier is reused, not the new
                // part's own identifier.
                selectedNodeIdentifier = _fluentPartState.PinnedPart.SelectedNodeIdentifier;

                var currentPartLaterThanPinnedPart = currentPartIndex > pinnedPartIndex;
                if (partToSelectIndex > pinnedPartIndex)
                {
                    sourceIndex = currentPartLaterThanPinnedPart ? currentSourceIndex : currentDestinationIndex;
                }
                else
                {
                    destinationIndex = currentPartLaterThanPinnedPart ? currentSourceIndex : currentDestinationIndex;
                }
            }
            else
            {
                // With a single part, the part's own remembered location is restored.
                // resetSelection applies when an existing selection is being replaced and both
                // remembered indexes are known; the node is then recomputed from the graph.
                sourceIndex = newPart.SourceIndex;
                destinationIndex = newPart.DestinationIndex;
                selectedNodeIdentifier = newPart.SelectedNodeIdentifier;
                resetSelection = _fluentPartState.SelectedPart != null
                                 && newPart.SourceIndex != null
                                 && newPart.DestinationIndex != null;
            }

            // Assigned before any graph lookups, because GetOrCeateSelectedLinqGraphAnalyzer and
            // the annotation code work from SelectedPart.
            _fluentPartState.SelectedPart = newPart;

            if (_fluentPartState.SelectedPart == null)
            {
                ClearCodeAnnotation();
            }
            else if (resetSelection)
            {
                // destinationIndex.Value is set here because resetSelection requires the part's
                // DestinationIndex, which was copied above. The produced node's
                // IndexInOperatorLambda becomes the destination index.
                var graphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
                var nodeIdentifier = graphAnalyzer.GetProducedNodeIdentifier(newPart.OperationIndex, destinationIndex.Value);

                UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart,
                    sourceIndex,
                    nodeIdentifier,
                    nodeIdentifier?.IndexInOperatorLambda, true);
            }
            else
            {
                // For a part flagged as throwing, the last produced item is selected. With
                // DestinationCount 5, failIndex is 4, and that item's node and its first source
                // decide both indexes. If no node exists there, all indexes are cleared.
                if (newPart.SelectedIndexThrowException && newPart.DestinationCount != null)
                {
                    int failIndex = newPart.DestinationCount.Value - 1;
                    var exceptionNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(newPart.OperationIndex, failIndex);

                    if (exceptionNode == null)
                    {
                        UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart, null, null, null, true);
                        return;
                    }

                    var sourceNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperationFirstSourceIdentifier(exceptionNode);
                    UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart,
                        sourceNodeIdentifier?.IndexInOperatorLambda,
                        exceptionNode,
                        exceptionNode?.IndexInOperatorLambda,
                        true);
                    // Called on this early-return path because the final call at the end of the
                    // method would otherwise be skipped.
                    ShowIQueryablePartialResultsWindowIfNecessary();
                    return;
                }

                // Restores a remembered selection when both a node identifier and at least one
                // index are known.
                if (selectedNodeIdentifier != null && (sourceIndex.HasValue || destinationIndex.HasValue))
                {
                    UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart, sourceIndex, selectedNodeIdentifier, destinationIndex, true);
                    ShowIQueryablePartialResultsWindowIfNecessary();
                    return;
                }

                // Defaults to the first item. A null DestinationCount makes the lifted comparison
                // false, so the graph's result count is tried next. For example, a graph count of
                // 3 stores DestinationCount 3 and selects index 0. A count of 0 or null leaves
                // destinationIndex null, and the indexes below become null too.
                if (!destinationIndex.HasValue)
                {
                    const int FIRST_INDEX = 0;
                    if (FIRST_INDEX < newPart.DestinationCount)
                    {
                        destinationIndex = FIRST_INDEX;
                    }
                    else
                    {
                        var destinationCount = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetResultsCount(_fluentPartState.SelectedPart.OperationIndex);
                        const int DESTINATION_COUNT_THRESHOLD = 0;
                        if (DESTINATION_COUNT_THRESHOLD < destinationCount)
                        {
                            _fluentPartState.SelectedPart.DestinationCount = destinationCount;
                            destinationIndex = FIRST_INDEX;
                        }
                    }
                }

                NodeIdentifier consumedExternalNode = null;
                if (destinationIndex.HasValue)
                {
                    // The produced node at the destination index gives the item's identifier; its
                    // first source then provides the source index.
                    consumedExternalNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(newPart.OperationIndex, destinationIndex.Value);
                }

                NodeIdentifier sourceNodeIdentifierRaw = null;
                if (consumedExternalNode != null)
                {
                    sourceNodeIdentifierRaw = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperationFirstSourceIdentifier(consumedExternalNode);
                }
                UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart,
                    sourceNodeIdentifierRaw?.IndexInOperatorLambda,
                    consumedExternalNode,
                    consumedExternalNode?.IndexInOperatorLambda, true);
            }

            // Reached by every path that does not return earlier.
            ShowIQueryablePartialResultsWindowIfNecessary();
        }

        /// <summary>
        /// Runs at most once per state: the first time any visible part has 100000 or more items,
        /// the partial-results window opens. With counts 12 and 250000 it opens. Parts with a null
        /// count never match.
        /// </summary>
        private void ShowIQueryablePartialResultsWindowIfNecessary()
        {
            if (_fluentPartState.PartialResultsWindowShownOnce)
            {
                return;
            }
            var visibleFluentParts = _fluentPartState.SelectedInvocationParts;
            if (visibleFluentParts != null)
            {
                const int PARTIAL_RESULTS_OPEN_THRESHOLD = 100000;
                var destinationExceedsTheThreshold = visibleFluentParts.Any(part => part.DestinationCount >= PARTIAL_RESULTS_OPEN_THRESHOLD);
                if (destinationExceedsTheThreshold)
                {
                    PartDataTipService.ShowIQueryablePartialResultsWindow();
                    _fluentPartState.PartialResultsWindowShownOnce = true;
                }
            }
        }

        #endregion

        #region Highlighting
        /// <summary>
        /// Highlighting applies only while a part is selected; a null argument or no selection
        /// clears the highlight state and its colorizer.
        /// </summary>
        public void HighlightPart(FluentPart partToHighlight)
        {
            if ((_fluentPartState.SelectedPart == null) || (partToHighlight == null))
            {
                _fluentPartState.HighlightedPart = null;
                _highlightColorizer.ClearAnnotation();
                return;
            }

            _fluentPartState.HighlightedPart = partToHighlight;
            _highlightColorizer.Highlight(partToHighlight);
        }
        #endregion

        #region Update Indexes Methods

        public void UpdateSelectedIndexesForSelectedPart(int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex)
        {
            UpdateSelectedIndexes(_fluentPartState.SelectedPart, sourceIndex, selectedNodeIdentifier, destinationIndex);
        }


        /// <summary>
        /// Selects the part first if it belongs to another invocation, and returns if it still is
        /// not among the selected invocation's parts. Selecting a part that was not selected forces
        /// the update through even when the indexes look unchanged.
        /// </summary>
        public void UpdateSelectedIndexes(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex)
        {
            if (!_listenToChanges)
                return;

            UpdateSelectedPartIfNecessary(fluentPart);

            if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
                return;

            bool forceUpdate = false;
            if (!fluentPart.IsSelected)
            {
                forceUpdate = true;
                UpdateSelectedPart(fluentPart);
            }

            using (_updatingSelectedPartFlag.ToggleIfDefault())
            {
                using (_listenToChanges.ToggleIfDefault())
                {
                    // The first operation always gets a destination equal to its source. With
                    // source 3 and destination 5 on operation 0, the destination becomes 3.
                    if (fluentPart.OperationIndex == 0 && destinationIndex != sourceIndex)
                    {
                        destinationIndex = sourceIndex;
                    }

                    UpdateSelectedIndexesInternal(fluentPart, sourceIndex, selectedNodeIdentifier, destinationIndex, forceUpdate);
                }
            }
        }

        /// <summary>
        /// Unless forced, indexes identical to SelectedPart's current source, node and destination
        /// only redraw the colorizers. Otherwise the location is stored, neighbouring parts and
        /// reachability are recomputed, and all annotations are refreshed.
        /// </summary>
        public void UpdateSelectedIndexesInternal(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier,
            int? destinationIndex, bool forceUpdate)
        {
            // If part selection hasn't changed - don't update it
            if (!forceUpdate && _fluentPartState.SelectedPart.SourceIndex == sourceIndex
                             && _fluentPartState.SelectedPart.SelectedNodeIdentifier == selectedNodeIdentifier
                             && _fluentPartState.SelectedPart.DestinationIndex == destinationIndex)
            {
                ShowColorizers();
                return;
            }

            fluentPart.UpdateLocation(sourceIndex, selectedNodeIdentifier, destinationIndex);

            UpdateDisplayedPartsBasedOnSelectedPart(fluentPart);

            UpdateAnnotations();

        }

        /// <summary>
        /// Membership is tested against the parts of the currently selected invocation, so a part
        /// from another invocation triggers a full selection first.
        /// </summary>
        public void UpdateSelectedPartIfNecessary(FluentPart fluentPart)
        {
            if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
            {
                UpdateSelectedPart(fluentPart);
            }
        }


        public void UpdateDestinationIndexForSelectedPart(int producedIndex)
        {
            UpdateDestinationIndex(_fluentPartState.SelectedPart, producedIndex);
        }

        /// <summary>
        /// Given the position of a produced item, the graph supplies the item's node identifier and
        /// the node's first source. Their IndexInOperatorLambda values become the part's
        /// destination and source indexes, and the neighbouring parts and annotations are then
        /// refreshed.
        /// </summary>
        public void UpdateDestinationIndex(FluentPart fluentPart, int producedIndex)
        {
            if (!_listenToChanges)
                return;

            if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
                return;

            if (!fluentPart.IsSelected)
            {
                UpdateSelectedPart(fluentPart);
            }

            // Checked again because UpdateSelectedPart can change the selection state.
            if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
                return;

            using (_listenToChanges.ToggleIfDefault())
            {
                var producedNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(fluentPart.OperationIndex, producedIndex);

                var sourceNodeIdentifier =
                    _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperationFirstSourceIdentifier(producedNodeIdentifier);
                fluentPart.UpdateLocation(sourceNodeIdentifier?.IndexInOperatorLambda, producedNodeIdentifier,
                    producedNodeIdentifier?.IndexInOperatorLambda);

                UpdateDisplayedPartsBasedOnSelectedPart(fluentPart);

                UpdateAnnotations();
            }
        }

        #endregion

        #region Update of Selected Tree Nodes

        /// <summary>
        /// Order matters. CanNavigateBack and counts are needed by the reachability rules,
        /// reachability is first reset to Reachable, and indexes are propagated before reachability
        /// is judged. The exception scan runs last, so it can mark parts after a thrown exception
        /// as not reachable over the earlier results.
        /// </summary>
        private void UpdateDisplayedPartsBasedOnSelectedPart(FluentPart selectedPart)
        {
            UpdateCanNavigateBackProperty();
            ResetReachabilityProperty();
            UpdatePartsCount();

            if (selectedPart != null)
            {
                UpdateNotSelectedPartsIndexes(selectedPart);
                UpdateReachabilityForSelectedPart(selectedPart);
                UpdateErrorInfoForSelectedPart(selectedPart);
                UpdateReachabilityForNotSelectedParts(selectedPart);
            }

            UpdateExceptionInfoAndReachability();
        }

        /// <summary>
        /// True only when a pinned part exists and its OperationIndex differs from the selected
        /// part's.
        /// </summary>
        private bool IsMultiPartScenario()
        {
            return _fluentPartState.PinnedPart != null && _fluentPartState.SelectedPart != null && _fluentPartState.PinnedPart.OperationIndex != _fluentPartState.SelectedPart.OperationIndex;
        }

        private void UpdateCanNavigateBackProperty()
        {
            var graphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
            foreach (var part in _fluentPartState.SelectedInvocationParts)
            {
                var behavior = graphAnalyzer.Graph.GetOperatorBehavior(part.OperationIndex);
                // Parts without an operator behavior in the graph cannot navigate back.
                part.CanNavigateBack = behavior?.CanNavigateBack ?? false;
            }
        }

        private void ResetReachabilityProperty()
        {
            foreach (var part in _fluentPartState.SelectedInvocationParts)
            {
                part.Reachability = FluentPartReachability.Reachable;
            }
        }

        /// <summary>
        /// Counts come from the graph; a null count is stored as 0, so later checks treat an
        /// unknown count like an empty result.
        /// </summary>
        private void UpdatePartsCount()
        {
            foreach (var part in _fluentPartState.SelectedInvocationParts)
            {
                part.DestinationCount = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetResultsCount(part.OperationIndex);
                if (part.DestinationCount == null)
                {
                    part.DestinationCount = 0;
                }
            }
        }

        private void UpdateNotSelectedPartsIndexes(FluentPart selectedPart)
        {
            UpdatePreviousNotSelectedPartIndexes(selectedPart);
            UpdateNextNotSelectedPartIndexes(selectedPart);
        }

        /// <summary>
        /// Walks backwards recursively until GetPreviousPart returns null. With next-part source
        /// index 2, the previous part gets destination 2, the produced node at 2, and as source the
        /// first index GetConsumedIndexes returns for that operation and item. A null source index
        /// clears every earlier part.
        /// </summary>
        private void UpdatePreviousNotSelectedPartIndexes(FluentPart nextPart)
        {
            var previousPart = _fluentPartState.GetPreviousPart(nextPart);
            if (previousPart == null) //started with dependencies
            {
                return;
            }

            if (nextPart.SourceIndex == null)
            {
                previousPart.UpdateLocation(null, null, null);
                UpdatePreviousNotSelectedPartIndexes(previousPart);
                return;
            }

            var graphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
            var nextPartSourceIndex = nextPart.SourceIndex.Value;
            int? destinationIndex = null;
            var consumedIndexes = graphAnalyzer.GetConsumedIndexes(previousPart.OperationIndex, nextPartSourceIndex);
            if (consumedIndexes.Any())
            {
                destinationIndex = consumedIndexes.First();
            }
            var producedNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(previousPart.OperationIndex, nextPartSourceIndex);
            previousPart.UpdateLocation(destinationIndex, producedNodeIdentifier, nextPartSourceIndex);
            UpdatePreviousNotSelectedPartIndexes(previousPart);
        }

        /// <summary>
        /// Walks forwards recursively until GetNextPart returns null. With previous-part
        /// destination 4 and produced indexes [1, 7], the next part gets source 4, the consumed
        /// node at 4, and destination 1. Empty produced indexes leave the destination null, and a
        /// null destination clears every later part.
        /// </summary>
        private void UpdateNextNotSelectedPartIndexes(FluentPart previousPart)
        {
            var nextPart = _fluentPartState.GetNextPart(previousPart);
            if (nextPart == null)
            {
                return;
            }

            if (previousPart.DestinationIndex == null)
            {
                nextPart.UpdateLocation(null, null, null);
                UpdateNextNotSelectedPartIndexes(nextPart);
                return;
            }

            var graphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
            var sourceIndexes = graphAnalyzer.GetProducedIndexes(previousPart.OperationIndex, previousPart.DestinationIndex.Value).ToArray();
            int? sourceIndex = null;
            if (sourceIndexes.Length != 0)
            {
                sourceIndex = sourceIndexes[0];
            }

            int previousPartDestinationIndex = previousPart.DestinationIndex.Value;
            var sourceNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetConsumedNodeIdentifier(
                nextPart.OperationIndex,
                previousPartDestinationIndex);
            nextPart.UpdateLocation(previousPartDestinationIndex, sourceNode, sourceIndex);
            UpdateNextNotSelectedPartIndexes(nextPart);
        }

        /// <summary>
        /// Only parts without a destination are changed; others keep Reachable from the reset. A
        /// part that cannot navigate back becomes Unknown. One that can becomes Unknown when it or
        /// its previous part has any index, node or count, and NotReachable otherwise, including
        /// when no previous part exists.
        /// </summary>
        private void UpdateReachabilityForSelectedPart(FluentPart selectedPart)
        {
            if (selectedPart.DestinationIndex == null)
            {
                if (selectedPart.CanNavigateBack)
                {
                    if (selectedPart.SourceIndex != null || selectedPart.SelectedNodeIdentifier != null || selectedPart.DestinationCount > 0)
                    {
                        selectedPart.Reachability = FluentPartReachability.Unknown;
                        return;
                    }

                    var previousPart = _fluentPartState.GetPreviousPart(selectedPart);
                    if (previousPart == null)
                    {
                        selectedPart.Reachability = FluentPartReachability.NotReachable;
                        return;
                    }
                    if (previousPart.DestinationIndex != null || previousPart.SourceIndex != null || 
                        previousPart.SelectedNodeIdentifier != null || previousPart.DestinationCount.GetValueOrDefault() != 0)
                    {
                        selectedPart.Reachability = FluentPartReachability.Unknown;
                        return;
                    }
                    selectedPart.Reachability = FluentPartReachability.NotReachable;
                    return;
                }
                selectedPart.Reachability = FluentPartReachability.Unknown;
            }
        }

        /// <summary>
        /// The selected part is flagged as throwing only when its operator threw and the item at
        /// its destination is the exception node. ExceptionMessage is not set on this path, while
        /// ResetErrorInfo clears it.
        /// </summary>
        private void UpdateErrorInfoForSelectedPart(FluentPart selectedPart)
        {
            var selectedBehavior = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetOperatorBehavior(selectedPart.OperationIndex);

            if (selectedPart.DestinationIndex == null)
            {
                ResetErrorInfo(selectedPart);
                return;
            }

            var producedNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(selectedPart.OperationIndex, selectedPart.DestinationIndex.Value);
            var producedFlowNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetFlowNodeByNodeIdentifier(producedNodeIdentifier);

            if (selectedBehavior.ExceptionThrown && producedFlowNode.Index == selectedBehavior.ExceptionNodeIndex)
            {
                selectedPart.SelectedIndexThrowException = true;
                selectedPart.ExceptionFullName = selectedBehavior.ExceptionFullName;
                return;
            }

            ResetErrorInfo(selectedPart);
        }

        private void ResetErrorInfo(FluentPart fluentPart)
        {
            fluentPart.SelectedIndexThrowException = false;
            fluentPart.ExceptionFullName = null;
            fluentPart.ExceptionMessage = null;
        }


        /// <summary>
        /// A selected part that can navigate back starts the backward pass with known reachability.
        /// Otherwise reachability becomes unknown when the selected part has no source index.
        /// </summary>
        private void UpdateReachabilityForNotSelectedParts(FluentPart selectedPart)
        {
            if (selectedPart.CanNavigateBack)
            {
                UpdateReachabilityForPreviousNotSelectedParts(selectedPart, false);
            }
            else
            {
                UpdateReachabilityForPreviousNotSelectedParts(selectedPart, selectedPart.SourceIndex == null);
            }
            UpdateReachabilityForNextNotSelectedParts(selectedPart, false);
        }

        /// <summary>
        /// The boolean is passed on step by step and marks whether reachability is already unknown.
        /// When it is unknown, a previous part without a destination becomes Unknown. When it is
        /// known, a previous part that is completely empty becomes NotReachable if the part before
        /// it is missing or also empty, and Unknown otherwise. Parts with a destination keep their
        /// value.
        /// </summary>
        private void UpdateReachabilityForPreviousNotSelectedParts(FluentPart nextPart, bool reachabilityUnknown)
        {
            var previousPart = _fluentPartState.GetPreviousPart(nextPart);
            if (previousPart == null) //started with dependencies
            {
                return;
            }

            var stopReachabilityUpdate = reachabilityUnknown && previousPart.DestinationIndex == null;
            // The unknown state also passes backward past any part that cannot navigate back and
            // has no source index.
            var shouldContinueReachabilityUpdate = stopReachabilityUpdate || (!previousPart.CanNavigateBack && previousPart.SourceIndex == null);
            if (stopReachabilityUpdate)
            {
                previousPart.Reachability = FluentPartReachability.Unknown;
            }
            else if (!reachabilityUnknown)
            {
                if (previousPart.DestinationIndex == null)
                {
                    if (previousPart.SourceIndex == null && previousPart.SelectedNodeIdentifier == null)
                    {
                        if (previousPart.DestinationCount.GetValueOrDefault() == 0)
                        {
                            var prePreviousPart = _fluentPartState.GetPreviousPart(previousPart);
                            if (prePreviousPart == null)
                            {
                                previousPart.Reachability = FluentPartReachability.NotReachable;
                                shouldContinueReachabilityUpdate = false;
                            }
                            else
                            {
                                if (prePreviousPart.DestinationIndex == null
                                    && prePreviousPart.SourceIndex == null && prePreviousPart.SelectedNodeIdentifier == null
                                    && prePreviousPart.DestinationCount.GetValueOrDefault() == 0)
                                {
                                    previousPart.Reachability = FluentPartReachability.NotReachable;
                                    shouldContinueReachabilityUpdate = false;
                                }
                                else
                                {
                                    previousPart.Reachability = FluentPartReachability.Unknown;
                                    shouldContinueReachabilityUpdate = true;
                                }
                            }
                        }
                    }
                }
            }

            UpdateReachabilityForPreviousNotSelectedParts(previousPart, shouldContinueReachabilityUpdate);
        }

        /// <summary>
        /// Walks forwards. A next part without a destination becomes Unknown when it cannot
        /// navigate back or reachability is already unknown, and that unknown state is passed on.
        /// Otherwise a part with no destination, source or node becomes NotReachable. Parts with a
        /// destination keep Reachable.
        /// </summary>
        private void UpdateReachabilityForNextNotSelectedParts(FluentPart previousPart, bool reachabilityUnknown)
        {
            var nextPart = _fluentPartState.GetNextPart(previousPart);
            if (nextPart == null)
            {
                return;
            }

            var stopReachabilityUpdate = (!nextPart.CanNavigateBack || reachabilityUnknown) && nextPart.DestinationIndex == null;
            var shouldContinueReachabilityUpdate = stopReachabilityUpdate;
            if (stopReachabilityUpdate)
            {
                nextPart.Reachability = FluentPartReachability.Unknown;
            }
            else if (!reachabilityUnknown)
            {
                if (nextPart.DestinationIndex == null)
                {
                    if (nextPart.SourceIndex == null && nextPart.SelectedNodeIdentifier == null)
                    {
                        nextPart.Reachability = FluentPartReachability.NotReachable;
                        shouldContinueReachabilityUpdate = false;
                    }
                }
            }

            UpdateReachabilityForNextNotSelectedParts(nextPart, shouldContinueReachabilityUpdate);
        }

        /// <summary>
        /// Visits the selected invocation's parts in OperationIndex order and marks a part as
        /// throwing when its destination item is its operator's exception node. Every part after a
        /// throwing part becomes NotReachable. For parts 0 to 3 where part 1 hits the exception
        /// node, parts 2 and 3 become NotReachable. A part whose produced node is missing is
        /// NotReachable wherever it is.
        /// </summary>
        private void UpdateExceptionInfoAndReachability()
        {
            FluentPart exceptionFluentPart = null;
            foreach (var part in _fluentPartState.SelectedInvocationParts.OrderBy(p => p.OperationIndex))
            {
                if (part.DestinationIndex == null)
                {
                    if (exceptionFluentPart == null)
                    {
                        ResetErrorInfo(part);
                        continue;
                    }
                    // After an exception, a part without a destination loses its exception flag
                    // and name but keeps ExceptionMessage.
                    part.SelectedIndexThrowException = false;
                    part.ExceptionFullName = null;
                    part.Reachability = FluentPartReachability.NotReachable;
                    continue;
                }

                var producedNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(part.OperationIndex, part.DestinationIndex.Value);
                if (producedNodeIdentifier == null)
                {
                    part.Reachability = FluentPartReachability.NotReachable;
                    continue;
                }

                var producedFlowNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetFlowNodeByNodeIdentifier(producedNodeIdentifier);

                var behavior = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetOperatorBehavior(part.OperationIndex);
                if (behavior.ExceptionThrown && producedFlowNode.Index == behavior.ExceptionNodeIndex)
                {
                    exceptionFluentPart = part;
                    part.SelectedIndexThrowException = true;
                    part.ExceptionFullName = behavior.ExceptionFullName;
                }
                else
                {
                    if (exceptionFluentPart != null)
                    {
                        part.Reachability = FluentPartReachability.NotReachable;
                        ResetErrorInfo(part);
                    }
                    else
                    {
                        ResetErrorInfo(part);
                    }
                }
            }
            // The exception annotation is shown whenever any part matched and cleared otherwise.
            AnnotateFluentPartException(exceptionFluentPart);
        }
        #endregion

        #region Annotations

        #region Code Formatting

        /// <summary>
        /// Resets the location of every part in every invocation, not just the selected invocation,
        /// before refreshing.
        /// </summary>
        private void ClearCodeAnnotation()
        {
            foreach (var part in _fluentPartState.Parts)
            {
                part.UpdateLocation(null, null, null);
            }
            UpdateAnnotations();
        }

        /// <summary>
        /// Parts are refreshed first, so the colorizers and the code annotation service see the
        /// updated values.
        /// </summary>
        public void UpdateAnnotations()
        {
            RefreshAllParts();
            ShowColorizers();
            AnnotateCode();
        }

        private void RefreshAllParts()
        {
            foreach (FluentPart part in _fluentPartState.Parts)
            {
                part.Refresh();
            }
        }

        /// <summary>
        /// Annotate receives no part, so only whether a throwing part exists decides between
        /// showing and clearing.
        /// </summary>
        private void AnnotateFluentPartException(FluentPart partWithException)
        {
            if (partWithException != null)
            {
                _fluentExceptionAnnotator.Annotate();
                return;
            }
            _fluentExceptionAnnotator.ClearAnnotation();
        }

        private void ShowColorizers()
        {
            if (_fluentPartState.SelectedPart == null)
            {
                _fluentColorizer.ClearAnnotation();
                return;
            }
            _fluentColorizer.Annotate();
        }

        /// <summary>
        /// Code is annotated only when the selected part has a selected node identifier; otherwise
        /// every code annotation is cleared.
        /// </summary>
        private void AnnotateCode()
        {
            FluentPart selectedPart = _fluentPartState.SelectedPart;
            if (selectedPart == null)
            {
                _codeAnnotationService.ClearAll();
                return;
            }

            if (selectedPart.SelectedNodeIdentifier == null)
            {
                _codeAnnotationService.ClearAll();
                return;
            }

            _codeAnnotationService.Annotate(selectedPart.SelectedNodeIdentifier);
        }

        #endregion
        #endregion

        #region Commands

        /// <summary>
        /// Deselection runs first: it re-enables prediction and clears part locations and
        /// annotations. The state is then deactivated while the updating flag is set.
        /// </summary>
        public void Mute()
        {
            UpdateSelectedPart(null);
            using (_updatingSelectedPartFlag.ToggleIfDefault())
            {
                _fluentPartState.Deactivate();
            }

        }

        /// <summary>
        /// Evaluators are disposed before the map is emptied, so their value obtainers are
        /// released. The shared data-tip state, the part state, every annotator and colorizer, and
        /// the flow cache are then cleared.
        /// </summary>
        public void ClearAll()
        {
            foreach (var invocationPartsEvaluator in _invocationToEvaluatorsMapping.Values)
            {
                invocationPartsEvaluator.Dispose();
            }
            _fluentPartDataTipSharedState.Clear();
            _invocationToEvaluatorsMapping.Clear();
            _fluentPartState.ClearAll();
            _fluentExceptionAnnotator.ClearAnnotation();
            _codeAnnotationService.ClearAll();
            _fluentColorizer.ClearAnnotation();
            _flowExecutionService.ClearCache();
            _highlightColorizer.ClearAnnotation();
        }

        #endregion

        /// <summary>
        /// Owns at most one ExpressionValuesObtainer for one fluent invocation. It either writes a
        /// fixed error into its parts or asks the debuggee for the value of the flow tracer
        /// expression. It then parses the returned string into per-operation TraceInfo and writes
        /// counts and exception data into the parts.
        /// </summary>
        private class InvocationPartsEvaluator : IDisposable
        {
            /// <summary>
            /// Its full text, including trivia, forms the expression sent to the debuggee.
            /// </summary>
            private readonly SyntaxNode _operationCounterSyntaxNode;
            private readonly DebuggerShared.Hud.ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;
            private readonly IFluentExceptionAnnotator _fluentExceptionAnnotator;
            private readonly CompleteExpressionViewModelRepository _compleatExpressionViewModelRepository;
            private readonly IEnumerable<FluentPart> _parts;
            private readonly string _errorMessage;

            private DebuggerShared.Hud.ExpressionValuesObtainer _expressionValuesObtainer;

            public InvocationPartsEvaluator(
                SyntaxNode operationCounterSyntaxNode,
                DebuggerShared.Hud.ExpressionValuesObtainerFactory expressionValuesObtainerFactory,
                IFluentExceptionAnnotator fluentExceptionAnnotator,
                CompleteExpressionViewModelRepository compleatExpressionViewModelRepository,
                IEnumerable<FluentPart> parts, string errorMessage = null)
            {
                _operationCounterSyntaxNode = operationCounterSyntaxNode;
                _expressionValuesObtainerFactory = expressionValuesObtainerFactory;
                _fluentExceptionAnnotator = fluentExceptionAnnotator;
                _compleatExpressionViewModelRepository = compleatExpressionViewModelRepository;
                _parts = parts;
                _errorMessage = errorMessage;
            }

            /// <summary>
            /// Detaches and disposes any earlier obtainer first, so a repeated call leaves no
            /// second handler attached. With an error message, every part gets that error and
            /// nothing is requested.
            /// </summary>
            public void Evaluate(string filePath)
            {
                if (_expressionValuesObtainer != null)
                {
                    _expressionValuesObtainer.ExpressionValuesObtained -= ExpressionValuesObtainerOnExpressionValuesObtained;
                    _expressionValuesObtainer?.Dispose();
                }

                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    foreach (var part in _parts)
                    {
                        part.UpdateError(_errorMessage);
                    }

                    return;
                }

                // The node's full text with a fixed suffix appended is the single expression
                // requested.
                string injectedCode = _operationCounterSyntaxNode.ToFullString() + " ,nse";

                // The request is limited by a timeout of 1000; a timed-out evaluation comes back
                // as an InvalidDataValue with HasTimedOut set.
                _expressionValuesObtainer = _expressionValuesObtainerFactory.Create(filePath, injectedCode.Enumerate(), timeout: 1000);
                _expressionValuesObtainer.ExpressionValuesObtained += ExpressionValuesObtainerOnExpressionValuesObtained;
            }

            /// <summary>
            /// The handler runs once: it detaches itself and disposes the obtainer before reading
            /// the result. An empty result, a value that is not a DebugValue, and a blank raw
            /// string all clear the parts. A timed-out value marks them as timed out. Other invalid
            /// values and thrown exceptions mark them as errors. Only a non-blank raw string is
            /// parsed.
            /// </summary>
            private void ExpressionValuesObtainerOnExpressionValuesObtained(object sender, ExpressionValuesObtainedArgs e)
            {
                if (_expressionValuesObtainer != null)
                {
                    _expressionValuesObtainer.ExpressionValuesObtained -= ExpressionValuesObtainerOnExpressionValuesObtained;
                    _expressionValuesObtainer.Dispose();
                }

                var expressionWithValue = e.ExpressionWithValues.FirstOrDefault();
                if (expressionWithValue == null)
                {
                    ClearPartViewModelsResults();
                    return;
                }

                var result = expressionWithValue.Value;
                if (result is InvalidDataValue)
                {
                    var invalidDataValue = result as InvalidDataValue;
                    Logger.SolvaVex.Warn($"Failed to evaluate LINQ trace method:\r\n{_operationCounterSyntaxNode}\r\nError Message:\r\n{invalidDataValue}");
                    if (invalidDataValue.HasTimedOut)
                    {
                        OnTimeOutWhileEvaluating();
                    }
                    else
                    {
                        OnErrorWhileEvaluating(invalidDataValue.ToString());
                    }
                    return;
                }

                var debugValue = result as DebugValue;
                if (debugValue == null)
                {
                    ClearPartViewModelsResults();
                    return;
                }

                if (debugValue.RepresentsThrownException)
                {
                    OnErrorWhileEvaluating(debugValue.ToString());
                    return;
                }

                var debugValueRawString = debugValue.GetRawString();
                if (string.IsNullOrWhiteSpace(debugValueRawString))
                {
                    ClearPartViewModelsResults();
                    return;
                }

                UpdateParts(debugValueRawString);
            }

            /// <summary>
            /// Counts become null and evaluations Empty, so the parts show no result rather than a
            /// stale one.
            /// </summary>
            private void ClearPartViewModelsResults()
            {
                foreach (var part in _parts)
                {
                    part.DestinationCount = null;
                    part.SelectedIndexThrowException = false;
                    part.Evaluation = FluentPartEvaluation.Empty;
                }
                _fluentExceptionAnnotator.ClearAnnotation();
                _compleatExpressionViewModelRepository.RequestUpdate();
            }

            private void OnTimeOutWhileEvaluating()
            {
                foreach (var part in _parts)
                {
                    part.UpdateTimeOut();
                }

                _fluentExceptionAnnotator.ClearAnnotation();
                _compleatExpressionViewModelRepository.RequestUpdate();
            }

            /// <summary>
            /// Every part gets the same message; it is also logged without showing any UI.
            /// </summary>
            private void OnErrorWhileEvaluating(string errorMessage)
            {
                foreach (var part in _parts)
                {
                    part.UpdateError(errorMessage);
                }

                _fluentExceptionAnnotator.ClearAnnotation();
                _compleatExpressionViewModelRepository.RequestUpdate();
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while getting Fluent trace results from debuggee. \n" + errorMessage);
            }

            /// <summary>
            /// The exception annotation is cleared first and added back only if a part in the new
            /// trace threw.
            /// </summary>
            private void UpdateParts(string counterAsString)
            {
                _fluentExceptionAnnotator.ClearAnnotation();
                var partsTraceInfos = FlowTracer.ParseIndexes(counterAsString);
                UpdatePartByTraceInfo(partsTraceInfos);
            }

            /// <summary>
            /// Trace entries are matched to parts by OperationIndex. For example, an entry for
            /// operation 2 with NumberOfItems 7 sets that part's DestinationCount to 7. The
            /// exception flag changes only when VilUtils says the exception can be reliably
            /// predicted; otherwise the part keeps its earlier flag. Parts without an entry lose
            /// their count and exception data, yet every part is marked Ok.
            /// </summary>
            private void UpdatePartByTraceInfo(Dictionary<int, TraceInfo> partsTraceInfos)
            {
                foreach (var part in _parts)
                {
                    if (partsTraceInfos.TryGetValue(part.OperationIndex, out TraceInfo traceInfo))
                    {
                        part.DestinationCount = traceInfo.NumberOfItems;
                        if (VilUtils.ExceptionCanBeReliablyPredicted(traceInfo.ExceptionFullName))
                        {
                            part.SelectedIndexThrowException =
                                traceInfo.HasException;
                        }

                        if (part.SelectedIndexThrowException)
                        {
                            // The name is taken from the entry's ExceptionType, and Annotate can
                            // run once for each throwing part.
                            part.ExceptionFullName = traceInfo.ExceptionType;
                            part.ExceptionMessage = traceInfo.ExceptionMessage;
                            _fluentExceptionAnnotator.Annotate();
                        }
                        else
                        {
                            part.ExceptionFullName = null;
                        }
                    }
                    else
                    {
                        part.DestinationCount = default(int?);
                        part.SelectedIndexThrowException = false;
                        part.ExceptionFullName = null;
                        part.ExceptionMessage = null;
                    }
                    part.Evaluation = FluentPartEvaluation.Ok;
                }

                _compleatExpressionViewModelRepository.RequestUpdate();
            }

            /// <summary>
            /// Releases the current obtainer if one exists; ClearAll calls this for every
            /// registered evaluator.
            /// </summary>
            public void Dispose()
            {
                _expressionValuesObtainer?.Dispose();
            }
        }
    }
}
