/*
 * Builds a serializable snapshot of the current debugging session and answers later queries about
 * it. GetCurrentState runs on the UI thread. It walks the current thread's stack, maps each frame
 * to the Roslyn syntax node of its enclosing code context, and turns each into an OzDebuggedMethod
 * filled with prediction, exception, dead-code, loop, branch and value data from the injected
 * analyzers. The snapshot is cached in _lastState, which MethodLocalFilePath searches, so it finds
 * nothing until GetCurrentState has succeeded once. The remaining queries locate a method node by
 * its "Namespace.Class.Member" identifier, convert method-relative line/column pairs into absolute
 * positions, and then serve signature help, completion, data tips, loop and branch values, child
 * values and exports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Package.DataValues;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Roslyn;
using DebuggerShared.Roslyn.SymbolHelpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Engine.ExpressionEvaluator;
using DebuggerShared.Visualizer.Engine.Import;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph;
using DebuggerShared.Visualizer.StatementsVisualization.InPlaceVisualization;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Debugger.Interop;
using Newtonsoft.Json;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.CloudDebugger.Protocol.Export;
using SolvaVex.CloudDebugger.Protocol.Intellisense;
using SolvaVex.CloudDebugger.Protocol.Intellisense.SignatureHelp;
using SolvaVex.CloudDebugger.Protocol.State;
using SolvaVex.DebuggerSharedPro.Commands.Export;
using SolvaVex.DebuggerSharedPro.Hud;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts;
using SolvaVex.DebuggerSharedPro.Services.Share.Decoration;
using SolvaVex.DebuggerSharedPro.Services.Share.SignatureHelp;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor.Intellisense;
using SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement;
using SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod;
using SolvaVex.Infrastructure;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Converters;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.StatementVisualization;
using SafeDebuggerShared.Package;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using AnonymousFunctionExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.AnonymousFunctionExpressionSyntax;
using BaseMethodDeclarationSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.BaseMethodDeclarationSyntax;
using BaseParameterListSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.BaseParameterListSyntax;
using BaseTypeDeclarationSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.BaseTypeDeclarationSyntax;
using IncompleteMemberSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.IncompleteMemberSyntax;
using MemberDeclarationSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.MemberDeclarationSyntax;
using NamespaceDeclarationSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.NamespaceDeclarationSyntax;
using TypeDeclarationSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.TypeDeclarationSyntax;

namespace SolvaVex.DebuggerSharedPro.Services.Share
{
    /// <summary>
    /// Exported as a shared MEF part, so one instance, and therefore one cached _lastState, serves
    /// every importer in the container.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OzDebuggerStateExtractor
    {
        private readonly PredictOrchestrator _predictOrchestrator;
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly ExceptionPrecognitionAnalyzer _exceptionPrecognitionAnalyzer;
        private readonly IRoslynServices _roslynServices;
        /// <summary>
        /// Taken from the language service in the constructor rather than imported; it supplies the
        /// dead-code branches greyed out in each method.
        /// </summary>
        private readonly BranchingPrecognitionAnalyzer _branchingAnalyzer;
        private readonly IVisualizationExtractor _visualizationExtractor;
        /// <summary>
        /// Created directly in the constructor and reused by GetChildrenOfValue and
        /// EvaluateForVilTest; GetExportValue builds its own evaluator instead.
        /// </summary>
        private readonly VsSDKExpressionEvaluator _vsSdkExpressionEvaluator;
        private readonly PredictDataTipInfoObtainer _predictDataTipInfoObtainer;
        private readonly IUIThreadInvoker _uiThreadInvoker;
        private readonly IEditorIntellisenseHintsService _intellisenseHintsService;
        private readonly IStackFrameDocumentInfoProvider _stackFrameDocumentInfoProvider;
        /// <summary>
        /// Source of the prediction error text and faulted flags copied into every OzPurpleLine.
        /// </summary>
        private readonly PredictEndOfMethodViewModel _purpleLineViewModel;
        /// <summary>
        /// Most recent non-null snapshot produced by GetCurrentState; stays null until the first
        /// successful call.
        /// </summary>
        private OzDebuggerState _lastState;

        [ImportingConstructor]
        public OzDebuggerStateExtractor(PredictOrchestrator predictOrchestrator,
            CompleteExpressionViewModelRepository completeExpressionViewModelRepository,
            ILanguageServiceFactory languageServiceFactory,
            ExceptionPrecognitionAnalyzer exceptionPrecognitionAnalyzer,
            IRoslynServices roslynServices, 
            IVisualizationExtractor visualizationExtractor,
            PredictDataTipInfoObtainer predictDataTipInfoObtainer,
            IUIThreadInvoker uiThreadInvoker,
            IEditorIntellisenseHintsService intellisenseHintsService,
            IStackFrameDocumentInfoProvider stackFrameDocumentInfoProvider,
            PredictEndOfMethodViewModel kavSegolViewModel
            )
        {
            // Any exception while wiring dependencies is logged without UI and swallowed, so
            // construction still succeeds, but every field assigned after the failing statement
            // stays null.
            try
            {
                _predictOrchestrator = predictOrchestrator;
                _repository = completeExpressionViewModelRepository;
                // The cast throws InvalidCastException if the factory returns a service of another
                // type; the catch below absorbs it and leaves the branching analyzer and later
                // fields unset.
                var languageService = (ILanguageServiceVersionSpecific)languageServiceFactory.GetOrCreate();
                _branchingAnalyzer = languageService.GetOrCreateBranchingPrecognitionAnalyzer();
                _exceptionPrecognitionAnalyzer = exceptionPrecognitionAnalyzer;
                _purpleLineViewModel = kavSegolViewModel;
                _roslynServices = roslynServices;
                _visualizationExtractor = visualizationExtractor;
                _predictDataTipInfoObtainer = predictDataTipInfoObtainer;
                _vsSdkExpressionEvaluator = new VsSDKExpressionEvaluator();
                _uiThreadInvoker = uiThreadInvoker;
                _intellisenseHintsService = intellisenseHintsService;
                _stackFrameDocumentInfoProvider = stackFrameDocumentInfoProvider;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// All debugger and editor access happens inside the UI-thread callback; results leave it
        /// through the captured state and exception locals.
        /// </summary>
        public OzDebuggerState GetCurrentState(PredictionResult predictionResult)
        {
            OzDebuggerState state = null;
            Exception exception = null;

            _uiThreadInvoker.Invoke(() =>
            {
                // Materialized at once because the sequence is lazy and would otherwise re-query
                // the debugger stack on each enumeration.
                var frames = GetCurrentStackTraceMethods().ToList();
                // In the Steam and NoPredict debugger modes only the top frame is kept; every
                // other mode keeps the whole stack.
                frames = Consts.SolvaVexDebuggerMode.In(SolvaVexDebuggerMode.Steam, SolvaVexDebuggerMode.NoPredict)
                    ? frames.Take(1).ToList()
                    : frames;
                
                // Index 0 marks the stack's top frame. Nodes from the orchestrator's
                // go-to-execution list are appended with no frame info and isTopFrame true, so
                // their file path, source, frame info and execution point stay null.
                var debuggedMethods = frames
                    .Select((frameAndContext,index) => { return ToOzDebuggedMethod(frameAndContext, predictionResult, index == 0); })
                    .Concat(_predictOrchestrator
                        .GetGoToExecutionMethods()
                        .Select(node => ToOzDebuggedMethod((null, node), predictionResult, true)))
                    .ToArray();
                
                // A failure here does not stop the snapshot from being built; the groups stay null
                // and the exception is rethrown only after the state has been cached.
                OzRelatedTextSpansGroup[] parametersAcrossMarginsGroups = null;
                try
                {
                    parametersAcrossMarginsGroups = this.GetParametersAcrossMarginsGroups();
                }
                catch (Exception e)
                {
                    exception = e;
                }

                // ShowValuesEverywhere compares the stored glance-mode integer with the enum
                // value. The timing casts truncate toward zero, so 12.9 ms becomes 12.
                state = new OzDebuggerState()
                {
                    Title = "Show-stopper bug in word frequency service",
                    RequestID = Guid.NewGuid(),
                    DebuggedMethods = debuggedMethods,
                    ParametersAcrossMarginsGroups = parametersAcrossMarginsGroups,
                    ShowValuesEverywhere = ElviRioSettings.Default.GlanceMode == (int)global::DebuggerShared.Settings.GlanceModeType.Everywhere,
                    InstrumentationMillis = (int) predictionResult.InstrumentationTimeSpan.TotalMilliseconds,
                    PredictMillis = (int) predictionResult.PredictTimeSpan.TotalMilliseconds,
                    GetValuesMillis = (int) predictionResult.GetValuesTimeSpan.TotalMilliseconds
                };
                

            });

            // State stays null only if the callback did not reach the assignment, and then the
            // previous snapshot is kept.
            if (state != null)
            {
                _lastState = state;
            }

            // Raised after caching, so callers see the parameter-grouping failure while
            // MethodLocalFilePath can still use the new snapshot.
            if (exception != null)
            {
                throw exception;
            }

            return state;
        }

        /// <summary>
        /// Finds a method in the last snapshot and resolves its local file path. With no methodText
        /// the first method with a matching identifier wins. Otherwise the declaration prefix must
        /// also match case-insensitively: for "int Foo() {" the '{' sits at index 10, so the first
        /// 8 characters, "int Foo(", are compared.
        /// </summary>
        public string MethodLocalFilePath(string methodIdentifier, string methodText)
        {
            OzDebuggedMethod frame = null;

            if (string.IsNullOrEmpty(methodText))
            {
                frame = _lastState?.DebuggedMethods.FirstOrDefault(m =>
                {
                    return m.MethodIdentifier == methodIdentifier;
                });
            }
            else
            {
                // The first '{' or '=' marks where the body or an expression body begins.
                var startOfMethodBody = methodText.IndexOfAny(new[] { '{', '=' });
                if (startOfMethodBody < 0)
                {
                    // Without either character there is no header to compare, so no file is
                    // resolved.
                    return null;
                }
                var textToCompare = methodText.TrimStart().Substring(0, startOfMethodBody - 2);
                frame = _lastState?.DebuggedMethods.FirstOrDefault(m =>
                {
                    // The cut length comes from methodText, and the same number of characters is
                    // taken from each candidate's Text.
                    startOfMethodBody = methodText.IndexOfAny(new[] { '{', '=' });
                    if (startOfMethodBody < 0)
                    {
                        return false;
                    }

                    var text = m.Text.TrimStart().Substring(0, startOfMethodBody - 2);

                    return
                        m.MethodIdentifier == methodIdentifier &&
                        text.ToLower() == textToCompare.ToLower();
                });
            }

            // Reached when no snapshot exists yet or no cached method matches.
            if (frame == null)
            {
                return null;
            }

            // Resolved from the frame info stored in the snapshot, not from the live stack.
            return _stackFrameDocumentInfoProvider.DocumentLocalFilePath(frame.FrameInfo);
        }


        /// <summary>
        /// Lazily yields (document info, code-context node) for each real stack frame, top first.
        /// Any failure on the top frame throws, while failures on deeper frames skip that frame.
        /// Since every skip needs isTopFrame to be false, the first pair yielded always belongs to
        /// the top real frame.
        /// </summary>
        private IEnumerable<(StackFrameDocumentInfo, SyntaxNode)> GetCurrentStackTraceMethods()
        {
            var framesInStack = VisualizerShared.DebugController.GetCurrentThreadStackTrace()
                .Where(frame => frame.Item1.IsRealFrame());
            bool isTopFrame = true;

            foreach (var frameWithContext in framesInStack)
            {
                var info = _stackFrameDocumentInfoProvider.GetDocumentInfo(frameWithContext.Item1);
                if (info == null)
                {
                    if (isTopFrame)
                    {
                        throw new InvalidOperationException(
                            $"Failed to get document for method {frameWithContext.Item2.FunctionName}");
                    }

                    continue;
                }

                // The workspace is searched by the debugger's local file path.
                var document = _roslynServices.Workspace.GetDocument(info.LocalFilePath);

                if (document == null)
                {
                    if (isTopFrame)
                    {
                        throw new InvalidOperationException($"Document {info.LocalFilePath} not found in workspace");
                    }

                    continue;
                }

                // Blocks on the async call; this runs on the UI thread inside GetCurrentState.
                var tree = document.GetSyntaxTreeAsync().Result;
                // Converts the frame's start location into an absolute offset in the tree.
                var position = tree.GetPosition(info.StartLocation);

                // Climbs from the node at the frame's position to its enclosing code context, such
                // as a method or lambda.
                var node = tree
                    .GetRoot()
                    .FindNode(position)
                    .GetParentCodeContext();
                // Fallback when no code context encloses the position: the grandparent of the
                // found node is used instead.
                if (node == null)
                {
                    node = tree.GetRoot().FindNode(position).Parent.Ancestors().FirstOrDefault();
                    if (node == null)
                    {
                        if (isTopFrame)
                        {
                            throw new InvalidOperationException(
                                $"Error to get correct method frame. This may happen when client code is completely wrong, such as code without any method context");
                        }

                        continue;
                    }
                }

                // Cleared only after a frame has been yielded, so a deeper frame's failure never
                // throws.
                isTopFrame = false;
                yield return (info, node);
            }
        }

        /// <summary>
        /// Returns the member's symbol name and "Namespace.Type" built from the nearest
        /// declarations found by GetAncestor. A method Run in class Worker inside namespace
        /// App.Core gives ("Run", "App.Core.Worker"); with no namespace declaration the second part
        /// is ".Worker". Returns (null, null) when no symbol binds.
        /// </summary>
        private (string, string) GetMemberAndContainingClassNames(SyntaxNode memberNode)
        {
            var symbol = GetNodeSymbol(memberNode);
            if (symbol == null)
            {
                return (null, null);
            }

            var inNamespace = memberNode.GetAncestor<NamespaceDeclarationSyntax>()?.Name?.ToString() ?? "";

            var containingClass = memberNode.GetAncestor<TypeDeclarationSyntax>()?.Identifier.ToString() ?? "";

            return (symbol.Name, inNamespace + "." + containingClass);
        }

        /// <summary>
        /// Converts one frame, or one go-to-execution node when info is null, into its transport
        /// model. Prediction data is filled only for the Success, PartialFailure and
        /// CompleteFailure statuses. For any other status only the top frame gets compilation
        /// errors, and deeper frames get neither.
        /// </summary>
        private OzDebuggedMethod ToOzDebuggedMethod((StackFrameDocumentInfo, SyntaxNode) frameAndMethod,
            PredictionResult predictionResult, bool isTopFrame)
        {
            var (info, node) = frameAndMethod;
            var (memberName, containingClass) = GetMemberAndContainingClassNames(node);

            var method = new OzDebuggedMethod();
            method.ContainingSourceFile = info?.SourceCode;
            method.FilePath = info?.OriginalFilePath;
            method.FrameInfo = info?.StackFrameInfo;
            method.MethodIdentifier = GetMethodIdentifier(node);
            method.MethodName = memberName;
            method.ClassName = containingClass;
            // Pads with column minus one spaces so the first line keeps its original indentation:
            // a method starting at column 9 gets 8 spaces, matching the untouched indentation of
            // later lines.
            method.Text = new string(' ', node.GetStartLocation().Column - 1) + node;
            if (predictionResult.Status == PredictionResultStatus.Success ||
                predictionResult.Status == PredictionResultStatus.PartialFailure ||
                predictionResult.Status == PredictionResultStatus.CompleteFailure)
            {
                method.PurpleLine = GetPurpleLineViewModel(predictionResult);
                // Each collection is ordered by start line or part ID so clients receive a stable
                // order.
                method.ExceptionViewModels = GetExceptionViewModels(node)
                    .OrderBy(vm => vm.TextSpan.Start.Line)
                    .ToList();
                method.GrayOutDeadCodePaths = this.GetGrayOutDeadCodePaths(node)
                    .OrderBy(gray => gray.Start.Line)
                    .ToArray();
                method.GoToExecutionRanges =
                    this.GetGoToExecutionRanges(node)
                        .OrderBy(gotoEx => gotoEx.Start.Line)
                        .ToArray();
                method.Loops = this.GetLoopsState(node)
                    .OrderBy(loop => loop.PredictPartID)
                    .ToArray();
                method.Branches = this.GetBranchesState(node)
                    .OrderBy(branch => branch.PredictPartID)
                    .ToArray();
                // Go-to-execution nodes have no frame info and therefore no execution point.
                if (info != null)
                {
                    method.ExecutionPoint = GetExecutionPoint(info, node, isTopFrame);
                }

                // When prediction ran, errors are not reported, so the array is empty rather than
                // null.
                method.CompilationErrors = new OzCompilationError[0];
                this.ObtainStatementData(method, node);
            }
            else if (isTopFrame)
            {
                // Errors are computed only for the top frame, where a failed prediction most
                // likely comes from uncompilable code.
                method.CompilationErrors = GetCompilationErrors(node);
            }

            return method;
        }

        /// <summary>
        /// Returns null when the prediction produced no purple line. The span is normalized against
        /// the code context of the predicted node, not against the frame's method, and the error
        /// flags come from the shared view model.
        /// </summary>
        private OzPurpleLine GetPurpleLineViewModel(PredictionResult predictionResult)
        {
            if (predictionResult.PurpleLineData == null)
            {
                return null;
            }

            return new OzPurpleLine
            {
                TextSpan = OzConvert.ToNormalizedOzTextSpan(predictionResult.PurpleLineData.PredictSpan,
                    predictionResult.PurpleLineData.PredictNode.GetParentCodeContext()),
                Error = _purpleLineViewModel.PredictionErrors,
                IsPartiallyFaulted = _purpleLineViewModel.IsPredictPartiallyFaulted,
                IsCompletelyFaulted = _purpleLineViewModel.IsPredictCompletelyFaulted
            };
        }

        /// <summary>
        /// Collects error-severity diagnostics from the whole compilation, keeping only those in
        /// the node's own tree.
        /// </summary>
        private OzCompilationError[] GetCompilationErrors(SyntaxNode node)
        {
            var semanticErrors = _roslynServices.GetSemanticModel(node.SyntaxTree).Compilation.GetDiagnostics()
                .Where(d => d.Severity == DiagnosticSeverity.Error).Where(d => node.SyntaxTree == d.Location.SourceTree);
            // An incomplete member has no reliable span, so every error in its file is kept;
            // otherwise only errors inside the method's span remain.
            if (!(node is IncompleteMemberSyntax))
            {
                semanticErrors = semanticErrors.Where(err =>
                    node.Span.Contains(err.Location.SourceSpan)); //only show error if it's in the current method scope
            }

            // The diagnostic's ToString is used as the message, and spans are made relative to the
            // method node.
            return semanticErrors.Select(e => new OzCompilationError()
            {
                Message = e.ToString(),
                TextSpan = OzConvert.ToNormalizedOzTextSpan(e.Location.SourceSpan, node)
            }).ToArray();
        }

        /// <summary>
        /// The debugger's start and end locations become a span relative to the method node,
        /// flagged with whether this is the top frame.
        /// </summary>
        private OzExecutionPoint GetExecutionPoint(StackFrameDocumentInfo info, SyntaxNode node, bool isTopFrame)
        {
            return new OzExecutionPoint
            {
                TextSpan = OzConvertAdvanced.ToNormalizedOzTextSpan(info.StartLocation, info.EndLocation, node),
                IsTopFrameInStack = isTopFrame
            };
        }

        /// <summary>
        /// Locates the syntax node for a "Namespace.Class.Member" identifier. A null identifier
        /// gives null. By default only member declarations and anonymous functions are candidates.
        /// An empty filePath searches only the first project's documents; otherwise the file is
        /// matched by path, ignoring case, across all projects, and FileNotFoundException is thrown
        /// when absent.
        /// </summary>
        public SyntaxNode GetNodeByMethodIdentifier(string methodIdentifier, string filePath, string textToCompare = null,
            Predicate<SyntaxNode> predicate = null)
        {
            if (methodIdentifier == null)
            {
                return null;
            }

            predicate = predicate ?? (node =>
                node is MemberDeclarationSyntax ||
                node is AnonymousFunctionExpressionSyntax);

            List<SyntaxTree> syntaxTrees;
            if (string.IsNullOrEmpty(filePath))
            {
                syntaxTrees = _roslynServices
                    .Workspace
                    .CurrentSolution
                    .Projects
                    .First()
                    .Documents
                    .Select(doc => doc.GetSyntaxTreeAsync().Result)
                    .ToList();
            }
            else
            {
                var document = _roslynServices
                    .Workspace
                    .CurrentSolution
                    .Projects
                    .SelectMany(p => p.Documents)
                    .FirstOrDefault(doc => doc.FilePath.Equals(filePath, StringComparison.CurrentCultureIgnoreCase));
                if (document == null)
                {
                    throw new FileNotFoundException($"document {filePath} not found in project");
                }

                syntaxTrees = new List<SyntaxTree> { document.GetSyntaxTreeAsync().Result };
            }

            // Loose comparison on the member name alone is used in every debugger mode except
            // NODE_SERVER.
            return FindMethodInSyntaxTrees(methodIdentifier, textToCompare, predicate, syntaxTrees,
                Consts.SolvaVexDebuggerMode != SolvaVexDebuggerMode.NODE_SERVER);
        }

        /// <summary>
        /// Normalizes the identifier, then scans every node passing the predicate, computing each
        /// candidate's own identifier through the semantic model. With textToCompare the match must
        /// also equal the node's full text. After the loop, node holds the first match across all
        /// trees in order.
        /// </summary>
        private SyntaxNode FindMethodInSyntaxTrees(string methodIdentifier, string textToCompare,
            Predicate<SyntaxNode> predicate, List<SyntaxTree> syntaxTrees, bool withLooseMethodIdComparison)
        {
            // The accessor suffixes .get and .set are passed for removal, and the cut index is the
            // first '<', so generic parts are dropped before comparing.
            methodIdentifier = methodIdentifier.RemovePostfix(".get", ".set");
            methodIdentifier = methodIdentifier.RemoveFromIndex(methodIdentifier.IndexOf("<",
                StringComparison.CurrentCultureIgnoreCase));
            // Indexer identifiers keep only the text before '[' plus an empty "[]";
            // "App.Grid.this[int]" becomes "App.Grid.this[]".
            if (methodIdentifier.Contains("["))
            {
                methodIdentifier = methodIdentifier.RemoveFromIndex(methodIdentifier.IndexOf("[",
                    StringComparison.CurrentCultureIgnoreCase)) + "[]";
            }

            SyntaxNode node = null;
            var allNodes = new List<SyntaxNode>();
            // Matches accumulate across trees, so re-picking after each tree still returns the
            // earliest overall match.
            foreach (var syntaxTree in syntaxTrees)
            {
                allNodes.AddRange(syntaxTree.GetRoot().DescendantNodesAndSelf().Where(n =>
                {
                    if (!predicate(n))
                    {
                        return false;
                    }

                    var nodeMethodIdentifier = GetMethodIdentifier(n);
                    if (nodeMethodIdentifier == null)
                    {
                        return false;
                    }

                    // Loose mode compares only the text after the last dot, so "A.B.Run" matches
                    // "X.Y.Run" and the first such node wins.
                    if (withLooseMethodIdComparison)
                        return nodeMethodIdentifier.GetLastStringAfterDot() ==
                               methodIdentifier.GetLastStringAfterDot();
                    else
                        return nodeMethodIdentifier == methodIdentifier;
                }));

                if (string.IsNullOrEmpty(textToCompare))
                    node = allNodes.FirstOrDefault();
                else
                    node = allNodes.FirstOrDefault(n => n.ToString() == textToCompare);
            }

            // A miss is logged without UI, naming the file only when a single tree was searched,
            // and null is returned.
            if (node == null)
            {
                var file = syntaxTrees.Count == 1 ? syntaxTrees[0].FilePath : "";
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    $"Can't find method '{methodIdentifier}' in document " + file);
            }

            return node;
        }

        /// <summary>
        /// Builds the "Namespace.Class.Member" string also used as MethodIdentifier in snapshots;
        /// null when the node binds no symbol.
        /// </summary>
        public string GetMethodIdentifier(SyntaxNode m)
        {
            var (name, containingClass) = GetMemberAndContainingClassNames(m);
            if (name != null)
            {
                return containingClass + "." + name;
            }

            return null;
        }

        /// <summary>
        /// Declarations resolve through GetDeclaredSymbol; other nodes fall back to the symbol
        /// bound by GetSymbolInfo.
        /// </summary>
        private ISymbol GetNodeSymbol(SyntaxNode node)
        {
            var model = _roslynServices.GetSemanticModel(node.SyntaxTree);
            return model.GetDeclaredSymbol(node) ?? model.GetSymbolInfo(node).Symbol;
        }

        /// <summary>
        /// Keeps only the dead branches found by the branching analyzer inside this method, as
        /// method-relative spans.
        /// </summary>
        private IEnumerable<OzTextSpan> GetGrayOutDeadCodePaths(SyntaxNode node)
        {
            var deadNodesInMethod = _branchingAnalyzer.GetDeadCodeBranches()
                .Where(deadCodeNode => node.Contains(deadCodeNode));
            return deadNodesInMethod.Select(n => OzConvert.ToNormalizedOzTextSpan(n, node));
        }

        /// <summary>
        /// Yields nothing when no exception analysis is currently available; otherwise yields each
        /// offending expression inside the method with its exception type.
        /// </summary>
        private IEnumerable<OzExceptionViewModel> GetExceptionViewModels(SyntaxNode node)
        {
            var exceptionPrecognition =
                _exceptionPrecognitionAnalyzer.GetCurrentAnalysisOrRequestIfUnavailable()?.Analysis;
            if (exceptionPrecognition == null)
            {
                yield break;
            }

            foreach (var exceptionCausingExpression in exceptionPrecognition.ExceptionCausingExpressions)
            {
                var textSpan = node.Span;
                if (textSpan.Contains(exceptionCausingExpression.OffendingExpression.Span))
                {
                    yield return new OzExceptionViewModel
                    {
                        TextSpan =
                            OzConvert.ToNormalizedOzTextSpan(exceptionCausingExpression.OffendingExpression.Span, node),
                        ExceptionType = exceptionCausingExpression.ExceptionType
                    };
                }
            }
        }

        /// <summary>
        /// Fills the method's value lists in place. It first adds expression values overlapping the
        /// method, then adds the red, green and strikethrough boolean nodes of visible complete
        /// expressions contained in the method, and finally adds parameter values.
        /// </summary>
        private void ObtainStatementData(OzDebuggedMethod method, SyntaxNode node)
        {
            method.ValuesToDisplay.AddRange(GetExpressionWithValuesWithin(_visualizationExtractor.GetExpressionViewModels(), node, node));
            foreach (var completeExpression in _repository.GetVisibleViewModels())
            {
                if (!completeExpression.IsEmpty && node.Contains(completeExpression.ExpressionBeingVisualized))
                {
                    method.RedFalseNodes.AddRange(CreateExpressionsWithValuesForBoolean(node, completeExpression.RedNodes, false));
                    method.GreenTrueNodes.AddRange(CreateExpressionsWithValuesForBoolean(node, completeExpression.GreenNodes, true));
                    method.StrikethroughUnevaluatedNodes.AddRange(
                        completeExpression.UnevalutedNodes.Select(n => OzConvert.ToNormalizedOzTextSpan(n, node)));
                }
            }

            // Parameter values are filtered by the parameter list's span but normalized against
            // the whole method node, like other spans.
            BaseParameterListSyntax parameterList = node.GetParameterList();
            if (parameterList.Parameters.Count > 0) //init all method's parameters
            {
                method.ValuesToDisplay.AddRange(GetExpressionWithValuesWithin(_visualizationExtractor.GetParameterViewModels(), parameterList, node));
            }
        }

        /// <summary>
        /// Each vertex becomes a span with a fixed boolean value: Type "Boolean", Name "Boolean
        /// Value" and Value "True" or "False" from bool.ToString.
        /// </summary>
        private static IEnumerable<OzExpressionWithValue> CreateExpressionsWithValuesForBoolean(SyntaxNode node,
            IReadOnlyList<BooleanVertex> booleanVertex, bool value)
        {
            return booleanVertex.Select(n => new OzExpressionWithValue
            {
                TextSpan = OzConvert.ToNormalizedOzTextSpan(n.SyntaxNode, node),
                Value = new OzValue()
                {
                    Name = nameof(Boolean) + " Value",
                    Value = value.ToString(),
                    Type = typeof(bool).Name,
                }
            });
        }

        /// <summary>
        /// Yields an empty sequence, so GoToExecutionRanges is always an empty array.
        /// </summary>
        private IEnumerable<OzTextSpan> GetGoToExecutionRanges(SyntaxNode node)
        {
            yield break;
        }

        /// <summary>
        /// Reports branches inside the method. Their true/false values are evaluated synchronously
        /// first so that TrueValuesNum is populated, and a null count becomes 0.
        /// </summary>
        private IEnumerable<OzBranchState> GetBranchesState(SyntaxNode node)
        {
            var branchViewModels = this._visualizationExtractor.GetBranchViewModels();
            foreach (var kv in branchViewModels)
            {
                if (node.Span.Contains(kv.Key.TextSpan))
                {
                    kv.Value.GetTrueFalseValuesEvaluationSynchroniously();
                    yield return new OzBranchState
                    {
                        BranchSpan = OzConvert.ToNormalizedOzTextSpan(kv.Key.TextSpan, node),
                        TotalIterations = kv.Value.TrueValuesNum ?? 0,
                        PredictPartID = kv.Value.NodeId,
                        ParentPartID = kv.Value.ParentLoop.PartId
                    };
                }
            }
        }

        /// <summary>
        /// Line is relative to the method's first line and is converted by GetRoslynPosition before
        /// asking for parameter hints.
        /// </summary>
        public SignatureHelpResponse GetSignatureHelp(string identifier, string filePath, int line, int column)
        {
            var node = GetNodeByMethodIdentifier(identifier, filePath);
            int position = GetRoslynPosition(node, line, column);

            return SignatureHelpService.GetParameterHints(_roslynServices.GetSemanticModel(node.SyntaxTree), position);
        }

        /// <summary>
        /// The lookup runs at the raw position with an empty target string. Items sharing a display
        /// text are collapsed, keeping the first.
        /// </summary>
        public OzIntellisenseData GetIntellisense(string identifier, string filePath, int line, int column)
        {
            var node = GetNodeByMethodIdentifier(identifier, filePath);
            var position = GetRoslynPosition(node, line, column);

            var lookupParams = new IntellisenseSymbolsLookupParams()
            {
                SemanticModel = _roslynServices.GetSemanticModel(node.SyntaxTree),
                PositionInModel = position,
                IntellisenseTargetString = string.Empty,
                PositionInTargetString = 0
            };

            OzCompletionItem[] completionItems =
                _intellisenseHintsService.GetAvailableSymbols(lookupParams).AvailableSymbols
                    .Select(ToOzCompletionItem).DistinctBy(i => i.DisplayText).ToArray();
            return new OzIntellisenseData
            {
                CompletionItems = completionItems
            };
        }

        /// <summary>
        /// Documentation joins the summary and returns text with a newline, and accessibility is
        /// sent as the enum's name.
        /// </summary>
        private OzCompletionItem ToOzCompletionItem(ISymbol symbol)
        {
            var structuredDocumentation = DocumentationConverter.GetStructuredDocumentation(symbol, "\n");
            return new OzCompletionItem
            {
                DisplayText = symbol.ConvertSymbolToDisplayText(),
                InsertionText = symbol.ConvertSymbolToCode(),
                Accessiblity = symbol.DeclaredAccessibility.ToString(),
                Kind = symbol.GetMonacoEditorGlyph(),
                Detail = symbol.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat),
                Documentation =
                    structuredDocumentation.SummaryText + Environment.NewLine + structuredDocumentation.ReturnsText
            };
        }

        /// <summary>
        /// Finds the branch view model whose NodeId matches and loads its recorded values. For an
        /// if statement, list 0 holds the values and list 1 the predicate results, paired by Zip,
        /// which stops at the shorter list. Other branches return list 0 with a null predicate.
        /// Returns null when there are no view models or no ID matches.
        /// </summary>
        public async Task<OzBranchValues> GetBranchValues(int predictPartID)
        {
            var branchViewModels = this._visualizationExtractor.GetBranchViewModels();
            if (branchViewModels == null)
            {
                return null;
            }

            foreach (PredictIteratableExpressionViewModel predictPart in branchViewModels.Values)
            {
                if (predictPart.NodeId == predictPartID)
                {
                    var currentValues = await predictPart.GetLoopPartValues();
                    if (predictPart.IsIfStatement)
                    {
                        return new OzBranchValues()
                        {
                            Values = currentValues[0].DataMembers.LoadAllMembers().Zip(
                                currentValues[1].DataMembers.LoadAllMembers(),
                                (val, boolean) => new OzValueWithBool()
                                {
                                    Value = OzConvertAdvanced.ToOzValue(val),
                                    PredicateResult = (bool) boolean.PrimitiveValue
                                }).ToArray(),
                            HasBooleanValues = true
                        };
                    }

                    return new OzBranchValues()
                    {
                        Values = currentValues[0].DataMembers.Select(v => new OzValueWithBool()
                        {
                            Value = OzConvertAdvanced.ToOzValue(v),
                            PredicateResult = null
                        }).ToArray(),
                        HasBooleanValues = false
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Reports loops inside the method with their part ID, current iteration and total
        /// iterations as provided by the view model.
        /// </summary>
        private IEnumerable<OzLoopState> GetLoopsState(SyntaxNode node)
        {
            var predictViewModels = this._visualizationExtractor.GetPredictViewModels();

            foreach (var kv in predictViewModels)
            {
                if (node.Span.Contains(kv.Key.TextSpan))
                {
                    yield return new OzLoopState
                    {
                        LoopSpan = OzConvert.ToNormalizedOzTextSpan(kv.Key.TextSpan, node),
                        PredictPartID = kv.Value.PredictPart.PartId,
                        CurrentIteration = kv.Value.CurrentIteration,
                        TotalIterations = kv.Value.TotalIterationsString
                    };
                }
            }
        }

        /// <summary>
        /// Keeps values from the same file whose span overlaps withinNode's full span, trivia
        /// included, and whose value is non-null. Roslyn's IntersectsWith also counts spans that
        /// only touch at an edge. Spans are made relative to node and sorted by start line.
        /// </summary>
        private OzExpressionWithValue[] GetExpressionWithValuesWithin(
            Dictionary<VisualizationTarget, ExpressionViewModel> values, SyntaxNode withinNode, SyntaxNode node)
        {
            return values
                .Where(v => v.Key.SyntaxNodeOrToken.SyntaxTree.FilePath == withinNode.SyntaxTree.FilePath &&
                            withinNode.FullSpan.IntersectsWith(v.Key.TextSpan) &&
                             v.Value.ExpressionWithValue.Value != null)
                .Select(e => new OzExpressionWithValue
                {
                    Value = OzConvertAdvanced.ToOzValue(e.Value.ExpressionWithValue.Value),
                    TextSpan = OzConvert.ToNormalizedOzTextSpan(e.Key.TextSpan, node),
                    AdornmentPosition = e.Value.ShouldBeAboveLine ? OzAdornmentPosition.Above : OzAdornmentPosition.Inlined
                })
                .OrderBy(v => v.TextSpan.Start.Line)
                .ToArray();
        }

        /// <summary>
        /// Fetches every recorded value of a loop part from the orchestrator and converts the full
        /// member list.
        /// </summary>
        public async Task<OzValue[]> GetValuesForEachIteration(int loopPartId)
        {
            var value = await _predictOrchestrator.GetAllValuesOfNodeInLoop(loopPartId);

            return value.DataMembers.LoadAllMembers().Select(OzConvertAdvanced.ToOzValue).ToArray();
        }

        /// <summary>
        /// Appends the ",nse" no-side-effects format specifier once, so "obj.Items" is evaluated as
        /// "obj.Items,nse", and returns only its direct members.
        /// </summary>
        public OzValue[] GetChildrenOfValue(string valueInternalName)
        {
            if (!valueInternalName.EndsWith(",nse")) valueInternalName += ",nse";
            var dataValue = _vsSdkExpressionEvaluator.EvaluateExpression(valueInternalName);
            var value = dataValue.DataMembers.Select(OzConvertAdvanced.ToOzValue).ToArray();
            return value;
        }

        /// <summary>
        /// Resolves the token at a method-relative position and asks the data-tip obtainer for its
        /// value. Returns null when no data tip applies. The span is made relative to the token's
        /// enclosing method declaration.
        /// </summary>
        public OzValueWithSpan GetDataTipValue(string methodIdentifier, string filePath, int line, int column)
        {
            var node = GetNodeByMethodIdentifier(methodIdentifier, filePath);
            int position = GetRoslynPosition(node, line, column);
            var token = node.SyntaxTree.GetRoot().FindToken(position);
            var semanticModel = _roslynServices.GetSemanticModel(node.SyntaxTree);
            var dataTipInfo = _predictDataTipInfoObtainer.GetDataTipPosition(semanticModel, node.SyntaxTree, token, _repository);
            if (dataTipInfo == null)
            {
                return null;
            }

            var method = token.GetFirstAncestor<BaseMethodDeclarationSyntax>();
            return dataTipInfo.Value.ToOzValueWithSpan(dataTipInfo.Span, method);
        }

        private int GetRoslynPosition(SyntaxNode node, int line, int column)
        {
            var tree = node.SyntaxTree;
            var start = node.GetStartLocation();
            var position = tree.GetPosition(new DebuggerPosition(line + start.Line - 1, column));
            return position;
        }

        /// <summary>
        /// Each group of related parameter nodes from the extractor becomes one
        /// OzRelatedTextSpansGroup.
        /// </summary>
        public OzRelatedTextSpansGroup[] GetParametersAcrossMarginsGroups()
        {
            var relatedParameters = this._visualizationExtractor.GetParametersAcrossMargins();
            return relatedParameters.Select(BreakIntoMethods).ToArray();
        }

        private OzRelatedTextSpansGroup BreakIntoMethods(List<SyntaxNode> relatedNodes)
        {
            return new OzRelatedTextSpansGroup()
            {
                RelatedSpans = GetRelatedSpans(relatedNodes).ToList(),
            };
        }

        /// <summary>
        /// Splits a group by enclosing code context, giving one entry per method with its
        /// identifier and spans relative to that method.
        /// </summary>
        private IEnumerable<OzRelatedTextSpansInMethod> GetRelatedSpans(IEnumerable<SyntaxNode> relatedNodes)
        {
            return relatedNodes.GroupBy(node => node.GetParentCodeContext()).Select((IGrouping<SyntaxNode, SyntaxNode> nodesInMethod) =>
                new OzRelatedTextSpansInMethod()
                {
                    MethodIdentifier = this.GetMethodIdentifier(nodesInMethod.Key),
                    RelatedSpans = nodesInMethod.Select(n => OzConvert.ToNormalizedOzTextSpan(n, nodesInMethod.Key)).ToList()
                });
        }

        /// <summary>
        /// Evaluates with a fresh evaluator, and the value must be a DebugValue or the cast throws.
        /// Only C# output is produced, and JsonOutput stays null.
        /// </summary>
        public OzExportResult GetExportValue(string valueInternalName)
        {
            var value = new global::DebuggerShared.Visualizer.ExpressionEvaluation.VsSDKExpressionEvaluator()
                .EvaluateExpression(valueInternalName);
            var exporter = new CSharpExporter();
            return new OzExportResult()
            {
                CSharpOutput = exporter.ExportToCSharp((DebugValue)value),
                JsonOutput = null
            };
        }

        /// <summary>
        /// Returns the expression evaluated twice: once as given and once with ",nse" appended.
        /// Unlike GetChildrenOfValue, the suffix is added without checking whether it is already
        /// there.
        /// </summary>
        public (IDataValue,IDataValue) EvaluateForVilTest(string evaluatedCode)
        {
            var value1 = _vsSdkExpressionEvaluator.EvaluateExpression(evaluatedCode);
            evaluatedCode = evaluatedCode += ",nse";
            var value2 = _vsSdkExpressionEvaluator.EvaluateExpression(evaluatedCode);
            return (value1, value2);
        }
    }
}
