using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.DataValues;
using DebuggerShared.Services.ErrorNotification;
using Ilrun;
using Ilrun.Tracking;
using System.Reflection.Adds;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using SolvaVex.Debugger.Probe.Predict;
using Lmr = Microsoft.VisualStudio.Debugger.Metadata;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>
    /// Predict: runs the method the debugger is stopped in, ahead of the debugger, in the Ilrun interpreter, from an
    /// instrumented copy (<see cref="PredictInstrumenter"/>) compiled against the method's own compilation, and keeps
    /// what each loop does iteration by iteration, which branch each if takes, and how the method ends.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PredictOrchestrator
    {
        /// <summary>The longest prediction, in interpreted instructions; a longer one is cut there.</summary>
        internal const int MaxInstructionCount = 1000000;

        private readonly PredictState _predictState;
        private readonly IPredictedMethodProvider _methodProvider;
        private IReadOnlyList<SyntaxNode> _nodes = new SyntaxNode[0];
        private PredictLoopState _selectedPart;
        private bool _isPredictEnabled = true;
        private PredictedMethod _lastPredicted;
        private readonly ManualResetEventSlim _predictDone = new ManualResetEventSlim(true);
        private PredictionResult _lastResult;
        private TimeSpan _instrumentationTime, _predictTime, _getValuesTime;
        private SyntaxNode _ranUpTo;
        private int _ranUpToPosition;

        [ImportingConstructor]
        public PredictOrchestrator(PredictState predictState, [Import(AllowDefault = true)] IPredictedMethodProvider methodProvider)
        {
            _predictState = predictState;
            _methodProvider = methodProvider;
        }

        public IPredictState PredictState => _predictState;

        /// <summary>Whether Predict runs (the LINQ analysis turns it off while one of its parts is selected).</summary>
        public bool IsPredictEnabled
        {
            get => _isPredictEnabled;
            set
            {
                if (_isPredictEnabled != value)
                {
                    TogglePrediction();
                }
            }
        }

        /// <summary>What the predicted method returned (null for void, or when it threw).</summary>
        public object ReturnValue { get; private set; }

        /// <summary>The last value given to each local and assigned variable, by node id: the locals at the end of the method.</summary>
        public IReadOnlyDictionary<int, object> EndOfMethodValues { get; private set; } = new Dictionary<int, object>();

        /// <summary>Why the last prediction did not run to the end of the method, or null.</summary>
        public string FailureReason { get; private set; }

        public event EventHandler<PredictStartedEventArgs> PredictStarted;
        public event EventHandler<PredictEndedEventArgs> PredictEnded;
        public event EventHandler<PredictEvaluationDoneEventArgs> ExpressionEvaluationDone;
        public event EventHandler<PredictStatusEventArgs> PredictStatusChanged;

        public void TogglePrediction()
        {
            _isPredictEnabled = !_isPredictEnabled;
            PredictStatusChanged?.Invoke(this, new PredictStatusEventArgs(_isPredictEnabled, FailureReason));
        }

        /// <summary>
        /// Predicts the method of the current frame; without loops, only when <paramref name="predictAlsoIfNotLoop"/>.
        /// The same method with the same arguments is predicted again only when <paramref name="force"/> is set (the
        /// HUD controllers call this again when a prediction is done). Gives the prediction of the method (the last one
        /// when it is not run again), or a failure saying why nothing was predicted.
        /// </summary>
        public Task<PredictionResult> UpdatePrediction(bool force = false, bool predictAlsoIfNotLoop = false)
        {
            PredictedMethod method = _isPredictEnabled ? _methodProvider?.GetCurrentMethod() : null;
            string reason = method == null ? (_isPredictEnabled ? "There is no method to predict here." : "Predict is off.")
                : !predictAlsoIfNotLoop && !method.Method.DescendantNodes().Any(IsLoop) ? "The method has no loop to predict." : null;
            if (reason != null)
            {
                // Nothing predicted here: no loops of an earlier prediction stay, and that method is predicted again.
                _predictState.SetParts(new PredictLoopState[0]);
                ReturnValue = null;
                _lastResult = null;
                return Task.FromResult(new PredictionResult(PredictionResultStatus.Failure, reason));
            }
            if (!force && _lastPredicted != null && _lastPredicted.Method == method.Method
                && _lastPredicted.Arguments.SequenceEqual(method.Arguments) && _lastResult != null)
            {
                return Task.FromResult(_lastResult);
            }
            _lastPredicted = method;
            return Task.FromResult(Predict(method));
        }

        internal PredictionResult Predict(PredictedMethod method)
        {
            _predictDone.Reset();
            PredictStarted?.Invoke(this, new PredictStartedEventArgs(method));
            _nodes = method.Method.DescendantNodesAndSelf().ToList();
            _selectedPart = null;
            ReturnValue = null;
            FailureReason = null;
            _lastResult = null;
            _instrumentationTime = _predictTime = _getValuesTime = TimeSpan.Zero;
            _ranUpTo = null;
            _ranUpToPosition = -1;
            var parts = _nodes.Where(IsLoop).Select(n => new PredictLoopState(GetNodeId(n), n)).ToList();
            foreach (PredictLoopState part in parts)
            {
                part.PathFromRootToCurrent = part.Node.AncestorsAndSelf().Where(IsLoop).Reverse().Select(GetNodeId).ToList();
            }
            var endValues = new Dictionary<int, object>();
            PredictionResultStatus status;
            try
            {
                string assemblyPath = Compile(method);
                status = RunAndRecord(method, assemblyPath, parts, endValues);
            }
            catch (Exception e)
            {
                status = PredictionResultStatus.Failure;
                FailureReason = e.Message;
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Predict failed", e);
            }
            EndOfMethodValues = endValues;
            _predictState.SetParts(parts);
            _predictDone.Set();
            var result = new PredictionResult(status, FailureReason)
            {
                InstrumentationTimeSpan = _instrumentationTime,
                PredictTimeSpan = _predictTime,
                GetValuesTimeSpan = _getValuesTime,
                PurpleLineData = status == PredictionResultStatus.Failure ? null : GetPurpleLineData(method.Method, status == PredictionResultStatus.Success)
            };
            _lastResult = result;
            PredictStatusChanged?.Invoke(this, new PredictStatusEventArgs(_isPredictEnabled, FailureReason));
            PredictEnded?.Invoke(this, new PredictEndedEventArgs(result));
            ExpressionEvaluationDone?.Invoke(this, new PredictEvaluationDoneEventArgs(result));
            return result;
        }

        /// <summary>
        /// The code a prediction ran: the method's body from its start, to its end when the method ran to the end, else
        /// up to where it stopped in the last node whose run Predict recorded (none: nothing ran).
        /// </summary>
        private PurpleLineData GetPurpleLineData(MethodDeclarationSyntax method, bool ranToEnd)
        {
            SyntaxNode body = (SyntaxNode)method.Body ?? (SyntaxNode)method.ExpressionBody ?? method;
            return ranToEnd
                ? new PurpleLineData(body.Span, method)
                : new PurpleLineData(Microsoft.CodeAnalysis.Text.TextSpan.FromBounds(body.SpanStart, Math.Max(body.SpanStart, _ranUpToPosition)), _ranUpTo ?? method);
        }

        /// <summary>The code Predict ran: the method of the last prediction (none before one).</summary>
        public IEnumerable<SyntaxNode> GetDebuggedContextSyntaxNodes()
        {
            return _lastPredicted == null ? Enumerable.Empty<SyntaxNode>() : new SyntaxNode[] { _lastPredicted.Method };
        }

        /// <summary>
        /// The methods the predicted method calls whose source is at hand ("go to execution" opens them with the values
        /// passed), each once, in the order they are called; none before a prediction or while Predict is off.
        /// </summary>
        public IEnumerable<SyntaxNode> GetGoToExecutionMethods()
        {
            PredictedMethod predicted = _lastPredicted;
            if (!_isPredictEnabled || predicted == null)
            {
                return Enumerable.Empty<SyntaxNode>();
            }
            return predicted.Method.DescendantNodes()
                .Where(n => n is InvocationExpressionSyntax || n is ObjectCreationExpressionSyntax)
                .Select(n => predicted.SemanticModel.GetSymbolInfo(n).Symbol as IMethodSymbol)
                .Where(m => m != null)
                .SelectMany(m => (m.ReducedFrom ?? m).OriginalDefinition.DeclaringSyntaxReferences)
                .Select(reference => reference.GetSyntax())
                .Where(n => n is BaseMethodDeclarationSyntax && n != predicted.Method)
                .Distinct()
                .ToList();
        }

        /// <summary>Returns once no prediction is running (a prediction runs on the thread that asked for it).</summary>
        public void WaitForPredictToFinish()
        {
            _predictDone.Wait();
        }

        /// <summary>
        /// The values the node <paramref name="nodeId"/> got in <paramref name="loop"/>, one member per iteration that
        /// gave it one (the last value of that iteration), named by the iteration ("[3]").
        /// </summary>
        public Task<IDataValue> GetAllValuesOfNodeInLoop(PredictLoopState loop, int nodeId)
        {
            WaitForPredictToFinish();
            IEnumerable<IDataValue> values = loop.Iterations
                .Select((iteration, index) => new { iteration, index })
                .Where(i => i.iteration.Values.ContainsKey(nodeId))
                .Select(i => PredictedDataValue.FromObject(GetIterationName(i.index + 1), i.iteration.Values[nodeId].Last()));
            return Task.FromResult<IDataValue>(PredictedDataValue.Group(GetNodeName(nodeId), values));
        }

        /// <summary>
        /// The values the node <paramref name="nodeId"/> got in the innermost loop that holds it, one member per
        /// iteration (as above); no members where no predicted loop holds the node.
        /// </summary>
        public Task<IDataValue> GetAllValuesOfNodeInLoop(int nodeId)
        {
            WaitForPredictToFinish();
            SyntaxNode loopNode = nodeId >= 0 && nodeId < _nodes.Count ? _nodes[nodeId].Ancestors().FirstOrDefault(IsLoop) : null;
            PredictLoopState loop = loopNode == null ? null : _predictState.InnerStatesFlatten.FirstOrDefault(p => p.Node == loopNode);
            return loop != null
                ? GetAllValuesOfNodeInLoop(loop, nodeId)
                : Task.FromResult<IDataValue>(PredictedDataValue.Group(GetNodeName(nodeId), Enumerable.Empty<IDataValue>()));
        }

        /// <summary>
        /// Each time the if <paramref name="ifNodeId"/> was reached in <paramref name="loop"/>: "Values", the values the
        /// iteration gave its variables, and "Booleans", the branch taken (true for the if's own branch), both named by
        /// the iteration ("[3]") and in the same order.
        /// </summary>
        public Task<IDataValue> GetBranchTrueFalseValues(PredictLoopState loop, int ifNodeId)
        {
            WaitForPredictToFinish();
            var values = new List<IDataValue>();
            var booleans = new List<IDataValue>();
            for (int i = 0; i < loop.Iterations.Count; i++)
            {
                PredictIteration iteration = loop.Iterations[i];
                List<bool> branches;
                if (!iteration.Branches.TryGetValue(ifNodeId, out branches))
                {
                    continue;
                }
                string name = GetIterationName(i + 1);
                foreach (bool branch in branches)
                {
                    values.Add(PredictedDataValue.Group(name, iteration.Values.Select(v => PredictedDataValue.FromObject(GetNodeName(v.Key), v.Value.Last()))));
                    booleans.Add(PredictedDataValue.FromObject(name, branch));
                }
            }
            return Task.FromResult<IDataValue>(PredictedDataValue.Group(GetNodeName(ifNodeId),
                new IDataValue[] { PredictedDataValue.Group("Values", values), PredictedDataValue.Group("Booleans", booleans) }));
        }

        /// <summary>The iteration number of a value named by its iteration ("[3]" is 3), or null.</summary>
        public static int? ParseIterationNumber(string name)
        {
            int number;
            string trimmed = name?.Trim();
            if (trimmed == null || !trimmed.StartsWith("[") || !trimmed.EndsWith("]") ||
                !int.TryParse(trimmed.Substring(1, trimmed.Length - 2), out number))
            {
                return null;
            }
            return number;
        }

        /// <summary>
        /// Where the node <paramref name="nodeId"/> stands at the iteration <paramref name="parentIterationOneBased"/>
        /// of the loop <paramref name="parentPartId"/>: how many of the iterations up to it gave the node a value, and
        /// how many did in all (both one-based counts).
        /// </summary>
        public Tuple<int, int> MapLoopVariableIterationsToParentLoopIterations(int nodeId, int parentPartId, int? parentIterationOneBased)
        {
            PredictLoopState part = _predictState.InnerStatesFlatten.FirstOrDefault(p => p.PartId == parentPartId);
            if (part == null)
            {
                return Tuple.Create(0, 0);
            }
            int total = part.Iterations.Count(i => i.Values.ContainsKey(nodeId));
            int current = part.Iterations.Take(parentIterationOneBased ?? 0).Count(i => i.Values.ContainsKey(nodeId));
            return Tuple.Create(current, total);
        }

        private static string GetIterationName(int iterationOneBased)
        {
            return "[" + iterationOneBased + "]";
        }

        /// <summary>A node as its values are named: a variable by its name, any other node by its text.</summary>
        private string GetNodeName(int nodeId)
        {
            if (nodeId < 0 || nodeId >= _nodes.Count)
            {
                return string.Empty;
            }
            SyntaxNode node = _nodes[nodeId];
            var variable = node as VariableDeclaratorSyntax;
            return variable != null ? variable.Identifier.ValueText : node.ToString();
        }

        /// <summary>The id of <paramref name="node"/> in the predicted method (its place among the method's nodes), or -1.</summary>
        public int GetNodeId(SyntaxNode node)
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                if (_nodes[i].Span == node.Span && _nodes[i].RawKind == node.RawKind)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>In how many iterations of <paramref name="loop"/> the if <paramref name="ifNodeId"/> went each way (true, false).</summary>
        public Tuple<int, int> GetBranchTrueFalseCounts(PredictLoopState loop, int ifNodeId)
        {
            var branches = loop.Iterations.Where(i => i.Branches.ContainsKey(ifNodeId)).SelectMany(i => i.Branches[ifNodeId]).ToList();
            return Tuple.Create(branches.Count(b => b), branches.Count(b => !b));
        }

        /// <summary>Where iteration <paramref name="iterationZeroBased"/> stands among the iterations that reached the if, or -1.</summary>
        public int GetIterationIndexInBranch(int iterationZeroBased, PredictLoopState loop, int ifNodeId)
        {
            if (iterationZeroBased < 0 || iterationZeroBased >= loop.Iterations.Count || !loop.Iterations[iterationZeroBased].Branches.ContainsKey(ifNodeId))
            {
                return -1;
            }
            return loop.Iterations.Take(iterationZeroBased).Count(i => i.Branches.ContainsKey(ifNodeId));
        }

        /// <summary>The iteration (one-based) the user looks at in the loop <paramref name="partId"/>, or null if it was not predicted.</summary>
        public int? GetParentLoopCurrentIteration(int partId)
        {
            PredictLoopState part = _predictState.InnerStatesFlatten.FirstOrDefault(p => p.PartId == partId);
            return part == null || part.TotalIterationsOneBased == 0 ? (int?)null : part.CurrentIterationOneBased;
        }

        public void UpdateSelectedPart(PredictLoopState part)
        {
            _selectedPart = part;
        }

        /// <summary>Shows iteration <paramref name="iterationOneBased"/> of the selected loop (kept within its iterations).</summary>
        /// <summary>Shows an iteration the user picked (reported with <paramref name="action"/>).</summary>
        public void UpdateCurrentIterationForSelectedPart(int iterationOneBased, TelemetryAction action)
        {
            CompositeTelemetryService.Instance.TrackAction(action);
            UpdateCurrentIterationForSelectedPart(iterationOneBased);
        }

        public void UpdateCurrentIterationForSelectedPart(int iterationOneBased)
        {
            if (_selectedPart != null)
            {
                _predictState.SetCurrentIteration(_selectedPart, iterationOneBased);
            }
        }

        /// <summary>
        /// Whether the code at <paramref name="span"/>, in the file the view shows, lies in the method Predict ran (there
        /// Predict's own data tips show its values).
        /// </summary>
        public bool IsSpanWithinPrediction(Microsoft.CodeAnalysis.Text.TextSpan span, Microsoft.VisualStudio.Text.Editor.ITextView view)
        {
            var method = _lastPredicted?.Method;
            if (!_isPredictEnabled || method == null || string.IsNullOrEmpty(method.SyntaxTree.FilePath) ||
                !view.TextBuffer.Properties.TryGetProperty(typeof(Microsoft.VisualStudio.Text.ITextDocument), out Microsoft.VisualStudio.Text.ITextDocument document))
            {
                return false;
            }

            return string.Equals(System.IO.Path.GetFullPath(document.FilePath), System.IO.Path.GetFullPath(method.SyntaxTree.FilePath), StringComparison.OrdinalIgnoreCase)
                   && method.Span.Contains(span);
        }

        private static bool IsLoop(SyntaxNode node)
        {
            return node is ForStatementSyntax || node is ForEachStatementSyntax || node is WhileStatementSyntax || node is DoStatementSyntax;
        }

        private string Compile(PredictedMethod method)
        {
            Stopwatch watch = Stopwatch.StartNew();
            SyntaxTree tree = method.Method.SyntaxTree;
            MethodDeclarationSyntax instrumented = PredictInstrumenter.Instrument(method.Method, _nodes);
            SyntaxTree newTree = tree.WithRootAndOptions(tree.GetRoot().ReplaceNode(method.Method, instrumented), tree.Options);
            Compilation compilation = method.SemanticModel.Compilation
                .WithAssemblyName("SolvaVex.Predict." + Guid.NewGuid().ToString("N"))
                .ReplaceSyntaxTree(tree, newTree)
                .AddReferences(MetadataReference.CreateFromFile(typeof(Hook).Assembly.Location));

            string path = Path.Combine(Path.GetTempPath(), compilation.AssemblyName + ".dll");
            EmitResult result = compilation.Emit(path);
            _instrumentationTime = watch.Elapsed;
            if (!result.Success)
            {
                File.Delete(path);
                throw new InvalidOperationException("The method could not be compiled for Predict: " +
                    string.Join("; ", result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
            }
            return path;
        }

        private PredictionResultStatus RunAndRecord(PredictedMethod method, string assemblyPath, List<PredictLoopState> parts, Dictionary<int, object> endValues)
        {
            Stopwatch watch = Stopwatch.StartNew();
            var host = new InterpreterHost(new[] { assemblyPath, typeof(Hook).Assembly.Location });
            var vm = new VirtualMachine(host) { MaxInstructionCount = MaxInstructionCount };
            IMethodSymbol symbol = method.SemanticModel.GetDeclaredSymbol(method.Method);
            if (!symbol.IsStatic)
            {
                throw new NotSupportedException("Predict runs static methods only here: an instance method needs the debugged object.");
            }
            string typeName = GetMetadataName(symbol.ContainingType);
            Lmr.Type type = host.TypeUniverse.ResolveModule(assemblyPath).GetType(typeName, true, false);
            Lmr.MethodBase target = type.GetMethods().First(m => m.Name == symbol.Name && m.GetParameters().Length == symbol.Parameters.Length &&
                m.GetParameters().Zip(symbol.Parameters, (p, s) => p.ParameterType.IsByRef == (s.RefKind != RefKind.None) && IsSameType(p.ParameterType, s.Type)).All(b => b));
            Slot[] args = method.Arguments.Select(a => Utility.GetSlotForObject(vm.SlotFactory, a)).ToArray();

            bool cut = false;
            PredictionResultStatus status = PredictionResultStatus.Success;
            try
            {
                Slot result = vm.ExecuteMethod(target, new CallArgs(null, args));
                ReturnValue = result == null ? null : SlotDecoder.GetAsHostObject(result);
            }
            catch (MaxInstructionCountExceededException)
            {
                FailureReason = "The method runs too long to predict; the prediction is cut.";
                cut = true;
                status = PredictionResultStatus.PartialFailure;
            }
            catch (InterpreterException e)
            {
                FailureReason = "The method throws: " + e.Message;
                status = PredictionResultStatus.CompleteFailure;
            }
            finally
            {
                _predictTime = watch.Elapsed;
                watch.Restart();
                string[] lastCall = Record(vm, host.ExecutionTracker, parts, endValues)?.Split(':');
                _ranUpTo = lastCall == null ? null : _nodes[int.Parse(lastCall[1])];
                // A loop Predict went into (or round again) ran up to its body's start; any other node to its end.
                _ranUpToPosition = _ranUpTo == null ? method.Method.SpanStart
                    : lastCall[0] == PredictInstrumenter.BeginLoopKind || lastCall[0] == PredictInstrumenter.BeginInsideLoopKind
                        ? _ranUpTo.ChildNodes().OfType<StatementSyntax>().First().SpanStart
                        : _ranUpTo.Span.End;
                _getValuesTime = watch.Elapsed;
                File.Delete(assemblyPath);
            }

            foreach (PredictLoopState part in parts.Where(p => cut && p.TotalIterationsOneBased > 0))
            {
                part.TotalIterationsOneBasedString = part.TotalIterationsOneBased + "+";
            }
            return status;
        }

        private static string GetMetadataName(ITypeSymbol type)
        {
            var array = type as IArrayTypeSymbol;
            if (array != null)
            {
                return GetMetadataName(array.ElementType) + "[]";
            }
            if (type.ContainingType != null)
            {
                return GetMetadataName(type.ContainingType) + "+" + type.MetadataName;
            }
            return type.ContainingNamespace == null || type.ContainingNamespace.IsGlobalNamespace
                ? type.MetadataName
                : type.ContainingNamespace.ToDisplayString() + "." + type.MetadataName;
        }

        private static bool IsSameType(Lmr.Type type, ITypeSymbol symbol)
        {
            if (type.IsByRef)
            {
                return IsSameType(type.GetElementType(), symbol);
            }
            var array = symbol as IArrayTypeSymbol;
            if (array != null)
            {
                return type.IsArray && type.GetArrayRank() == array.Rank && IsSameType(type.GetElementType(), array.ElementType);
            }
            if (type.IsGenericParameter)
            {
                return symbol.TypeKind == TypeKind.TypeParameter && type.Name == symbol.Name;
            }
            if (!type.IsGenericType)
            {
                return type.FullName == GetMetadataName(symbol);
            }
            var named = symbol as INamedTypeSymbol;
            return named != null && type.GetGenericTypeDefinition().FullName == GetMetadataName(named)
                && type.GetGenericArguments().Zip(GetAllTypeArguments(named), (t, s) => IsSameType(t, s)).All(b => b);
        }

        private static IEnumerable<ITypeSymbol> GetAllTypeArguments(INamedTypeSymbol type)
        {
            return type.ContainingType == null
                ? (IEnumerable<ITypeSymbol>)type.TypeArguments
                : GetAllTypeArguments(type.ContainingType).Concat(type.TypeArguments);
        }

        /// <summary>
        /// Reads the calls of the instrumented method back from the tracker: each call left its tag ("kind:node id"),
        /// and a value call its value after it. The calls are replayed into the Hook's events, as a native run leaves them.
        /// Gives the tag of the last call (null when there was none).
        /// </summary>
        private static string Record(VirtualMachine vm, ExecutionTracker tracker, List<PredictLoopState> parts, Dictionary<int, object> endValues)
        {
            var running = new Stack<KeyValuePair<PredictLoopState, PredictIteration>>();
            string call = null;
            Hook.StartNewSubmission();
            for (int i = 0; i < tracker.Count; i++)
            {
                call = (string)Decode(vm, tracker[i]);
                string[] tag = call.Split(':');
                int id = int.Parse(tag[1]);
                PredictIteration iteration = running.Count > 0 ? running.Peek().Value : null;
                switch (tag[0])
                {
                    case PredictInstrumenter.BeginLoopKind:
                        Hook.BeginLoop(call);
                        running.Push(new KeyValuePair<PredictLoopState, PredictIteration>(parts.First(p => p.PartId == id), null));
                        break;
                    case PredictInstrumenter.BeginInsideLoopKind:
                        Hook.BeginInsideLoop(call);
                        PredictLoopState loop = running.Pop().Key;
                        running.Push(new KeyValuePair<PredictLoopState, PredictIteration>(loop, loop.StartIteration()));
                        break;
                    case PredictInstrumenter.EndLoopKind:
                        Hook.EndLoop(call);
                        running.Pop();
                        break;
                    case PredictInstrumenter.BranchKind:
                        Hook.LogEnterBranch(call);
                        if (iteration != null)
                        {
                            PredictIteration.Add(iteration.Branches, id, tag[2] == "1");
                        }
                        break;
                    case PredictInstrumenter.ValueKind:
                        object value = Decode(vm, tracker[++i]);
                        Hook.LogLoopValue(call, value);
                        endValues[id] = value;
                        if (iteration != null)
                        {
                            PredictIteration.Add(iteration.Values, id, value);
                        }
                        break;
                }
            }
            return call;
        }

        /// <summary>Simple values come out raw, any other object as a proxy kept in the VM.</summary>
        private static object Decode(VirtualMachine vm, TrackedSlot tracked)
        {
            return tracked.Value == null ? null : new ProxyMarshaller(vm).GetAsHostObject(tracked.Value, tracked.Value.TypeUniverse.GetBuiltInType(CorElementType.Object));
        }
    }
}
