using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach
{
    /// <summary>
    /// Contains the data used to implement ForEach enumeration
    /// </summary>
    public class ForeachStatementData
    {
        private readonly Debugger4 _debugger;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        public ForeachStatementData(SideEffectAnalyzer sideEffectAnalyzer, ForEachStatementSyntax foreachStatement, string codeFilePath)
        {
            _sideEffectAnalyzer = sideEffectAnalyzer;
            _debugger = VisualStudioServices.DteDebugger;
            this.ForeachStatement = foreachStatement;
            this.CodeFilePath = codeFilePath;
            // -1 means no item has been reached yet.
            CurrentIteration = -1;
        }

        /// <summary>
        /// An index of an item the debugger is currently at
        /// </summary>
        public int CurrentIteration { get; internal set; }

        /// <summary>
        /// Indicate that the inspected collection is an array
        /// </summary>
        public bool IsArray { get; set; }

        /// <summary>
        /// The total number of iterations - may be null if we couldn't figure out the number of iterations
        /// </summary>
        public uint? TotalIterations { get; internal set; }

        /// <summary>
        /// A syntax node describing the foreach statement
        /// </summary>
        public ForEachStatementSyntax ForeachStatement { get; set; }

        /// <summary>
        /// The path for the code file. Used by visualizer data enhancer to aggregate data.
        /// </summary>
        public string CodeFilePath { get; set; }

        /// <summary>
        /// Builds the text by appending ".Count" to the expression, so "items" becomes
        /// "items.Count". Returns null when the expression is not safe to evaluate again.
        /// </summary>
        private int? GetCollectionCount(DebuggerBreakStateData state)
        {
            var thingBeingIterated = this.ForeachStatement.Expression;

            if (IsSafeToReiterate(state.GetUpdatedParseData().SemanticModel, thingBeingIterated))
            {
                var valueText = thingBeingIterated + ".Count";
                return _debugger.GetNumericExpressionValue<int>(valueText);
            }
            return null;
        }

        public string FailureReason { get; private set; }

        /// <summary>
        /// Starts the process of loading all the collection items if possible
        /// </summary>
        public void LoadAllItemsIfPossible(bool allowSideEffects, DebuggerBreakStateData state)
        {
            var thingBeingIterated = this.ForeachStatement.Expression;

            // An early return leaves TotalIterations and CollectionBeingIterated as they were,
            // which is null on the first call.
            if (!VsSDKExpressionEvaluator.CanEvaluateExpression(thingBeingIterated))
            {
                return;
            }

            // When side effects are allowed, this check is skipped and any evaluable expression is
            // loaded.
            if (!allowSideEffects && !IsSafeToReiterate(state.GetUpdatedParseData().SemanticModel, thingBeingIterated))
            {
                return;
            }

            var parseData = state.GetUpdatedParseData();

            var expressionText = thingBeingIterated.ToString();
            var collection = GetCollection(expressionText);

            TotalIterations = collection.GetIndexOfOfLastIndexMember();
            CollectionBeingIterated = collection;
        }

        public IDataValue CollectionBeingIterated { get; internal set; }

        /// <summary>
        /// Matches by name prefix, so "System.Collections.Generic.List&lt;int&gt;" passes. The
        /// non-generic and generic IEnumerable are excluded even though they match the prefix.
        /// </summary>
        private static bool IsSafeDotNetCollection(ITypeSymbol type)
        {
            return type.ToDisplayString().StartsWith("System.Collections") &&
                   type.SpecialType != SpecialType.System_Collections_IEnumerable &&
                   type.SpecialType != SpecialType.System_Collections_Generic_IEnumerable_T;
        }

        /// <summary>
        /// If the expression being iterated is a subset of a collection - ie. a variable - our collection loading process with side effects should be safe.
        /// Currently this check is very strict and will not allow for iterating over LINQ expressions or function calls because it's not easy to identify whether they have side effects.
        /// </summary>
        private bool IsSafeToReiterate(SemanticModel model, ExpressionSyntax thingBeingIterated)
        {
            var symbolInfo = model.GetSymbolInfo(thingBeingIterated);
            
            // An unresolved symbol gives null here, which compares unequal to true, so the
            // expression is rejected.
            if (symbolInfo.Symbol?.Kind.In(SymbolKind.Field, SymbolKind.Local) == true)
            {
                if (!_sideEffectAnalyzer.HasSideEffects(model, thingBeingIterated, new SideEffectAnalysisOptions()))
                {
                    var iteratedExpressionText = thingBeingIterated.ToString();

                    // The type is taken from the runtime value, not the declared type, so a field
                    // declared as an interface is judged by its concrete class.
                    var iteratedType = VisualStudioServices.DteDebugger.EvaluateWithoutSideEffects(iteratedExpressionText, 10000).GetConcreteType();

                    return IsSafeDotNetCollection(iteratedType);
                }
            }

            return false;
        }

        private DebugValue GetCollection(string expressionText)
        {
            var evalResult = (DebugValue)_debugger.EvaluateWithSideEffects(expressionText, 10000);

            // Re-evaluates the expression wrapped in ToArray, so "items" becomes
            // "System.Linq.Enumerable.ToArray(items)". This enumerates the collection a second
            // time, with side effects.
            if (IsNotShownAsCollectionDueToCsharpEELimitation(evalResult))
            {
                expressionText = $"System.Linq.Enumerable.ToArray({expressionText})";
                evalResult = (DebugValue)_debugger.EvaluateWithSideEffects(expressionText, 10000);
            }

            // When the value has a results view node, that node is used; otherwise the evaluated
            // value itself is used.
            return evalResult.GetResultsViewNode() ?? evalResult;
        }

        private static bool IsNotShownAsCollectionDueToCsharpEELimitation(DebugValue debugValue)
        {
            var type = debugValue.GetConcreteType();
            return (!debugValue.CheckIsUsingTypeProxy())
                && (type.ImplementsInterface(typeof(System.Collections.Generic.ICollection<>)) ||
                    type.ImplementsInterface(typeof(System.Collections.ICollection)));
        }

        public static bool LoopHasStarted(ForEachStatementSyntax foreachStatement, DebuggerPosition debuggerLocation)
        {
            // The loop counts as started at any position except the start of the foreach statement
            // and the start of its iterated expression.
            return debuggerLocation != foreachStatement.GetStartLocation() &&
                 debuggerLocation != foreachStatement.Expression.GetStartLocation();
        }
    }
}
