/*
 * Builds a dictionary of debugger values for the method where execution is stopped, keyed by state
 * guid, method identifier, a method-relative text span and value names. ExtractCache reads the
 * current parse data and fills one dictionary in two passes. First come the values already shown
 * by visible expression view models inside the method. Then every non-literal expression and local
 * variable name that starts at or before the debugger position is evaluated through the expression
 * evaluator. Each value is stored with its data members down to a fixed depth, and repeated
 * expression text is evaluated once and reused with each occurrence's own span.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Extensions;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.CloudDebugger.Protocol.State;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using SolvaVex.StatementVisualization;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Services.Share
{
    /// <summary>
    /// MEF hands every importer the same single instance of this exporter.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class StateCacheExtractor
    {
        /// <summary>
        /// Depth counter for AddValueAndChildrenToCache: with 3, the root is stored at 3, its
        /// members at 2 and their members at 1, where recursion stops because 1 &gt; 1 is false.
        /// </summary>
        private const int ChildrenLevelDeep = 3;
        private readonly OzDebuggerStateExtractor _ozDebuggerStateExtractor;
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly DebugController _debugController;
        private readonly VsSDKExpressionEvaluator _vsSdkExpressionEvaluator;
        private readonly IUIThreadInvoker _uiThreadInvoker;

        /// <summary>
        /// An exception thrown while setting the fields, including from creating the evaluator, is
        /// logged without showing the error notification UI and is not rethrown.
        /// </summary>
        [ImportingConstructor]
        public StateCacheExtractor(DebugController debugController, CompleteExpressionViewModelRepository completeExpressionViewModelRepository, IUIThreadInvoker uiThreadInvoker, OzDebuggerStateExtractor ozDebuggerStateExtractor)
        {
            try
            {
                _repository = completeExpressionViewModelRepository;
                _vsSdkExpressionEvaluator = new VsSDKExpressionEvaluator();
                _uiThreadInvoker = uiThreadInvoker;
                _debugController = debugController;
                _ozDebuggerStateExtractor = ozDebuggerStateExtractor;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        /// <summary>
        /// Returns a fresh dictionary on each call; the method syntax comes from the latest parse
        /// data rather than a stored copy.
        /// </summary>
        public Dictionary<CacheKey, OzValue> ExtractCache(Guid stateGuid)
        {
            Dictionary<CacheKey, OzValue> cacheValues = new Dictionary<CacheKey, OzValue>();
            DebuggerBreakParseData debuggerBreakParseData = _debugController.GetUpdatedParseData();
            var method = debuggerBreakParseData.DebuggedCodeContext as BaseMethodDeclarationSyntax;
            string methodIdentifier = _ozDebuggerStateExtractor.GetMethodIdentifier(method);
            // Predicted values go in before evaluated ones, so the same dictionary holds both
            // kinds of entry.
            AddPredictExpressions(stateGuid, cacheValues, method, methodIdentifier);
            AddNonPredictExpressions(stateGuid, cacheValues, debuggerBreakParseData, method, methodIdentifier);
            return cacheValues;
        }

        private void AddNonPredictExpressions(Guid stateGuid, Dictionary<CacheKey, OzValue> cacheValues, DebuggerBreakParseData debuggerBreakParseData, BaseMethodDeclarationSyntax method,
            string methodIdentifier)
        {
            // Lazy query over every expression node in the method, leaving out literals such as 5
            // or "a" that need no evaluation.
            var expressions = from e in method.DescendantNodes().OfType<ExpressionSyntax>()
                              where !e.IsAnyLiteralExpression()
                              select e;

            // Yields the identifier token of each declared local, so `int a = 1, b;` contributes
            // both a and b.
            var localDeclarations = from v in method.DescendantNodes().OfType<LocalDeclarationStatementSyntax>().Select(declaration => declaration.Declaration).SelectMany(varDecl => varDecl.Variables)
                                    select v.Identifier;

            // Nodes and tokens are merged into one SyntaxNodeOrToken sequence, all expressions
            // first, then all declared identifiers.
            var moreExpressions = expressions.Select(expr => (SyntaxNodeOrToken)expr).Concat(localDeclarations.Select(decl => (SyntaxNodeOrToken)decl));
            int currentDebuggerPosition = debuggerBreakParseData.DebuggerPosition;
            // Memo from expression text to the entries built for its first occurrence, so
            // identical text is evaluated only once per call.
            var allMethodNotLiteralExpressions = new Dictionary<string, Dictionary<CacheKey, OzValue>>();
            foreach (var expression in moreExpressions)
            {
                // Only code that starts at or before the break point is evaluated; an item
                // starting exactly at the debugger position is still processed.
                if (expression.Span.Start > currentDebuggerPosition)
                {
                    // item is after the debugger position so we should ignore
                    continue;
                }
                // Nodes use AugmentToString for the text sent to the evaluator, while tokens use
                // their plain text.
                string text = expression.IsNode ? expression.AsNode().AugmentToString() : expression.AsToken().ToString();
                // For a repeat such as `x` appearing twice, the stored entries are copied through
                // the CacheKey copy constructor with only TextSpan replaced by this occurrence's
                // normalized span.
                if (allMethodNotLiteralExpressions.ContainsKey(text))
                {
                    // we already did this one
                    var collectedCacheValuesForThisExpression = allMethodNotLiteralExpressions[text].Select(kvp => new KeyValuePair<CacheKey, OzValue>(new CacheKey(kvp.Key)
                    {
                        TextSpan = expression.Span.ToNormalizedOzTextSpan((SyntaxNode)method)
                    }, kvp.Value)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    cacheValues.AddRange(collectedCacheValuesForThisExpression);
                    continue;
                }
                // Results that come back as InvalidDataValue are neither stored nor memoized, so
                // the same text is evaluated again at its next occurrence.
                IDataValue dataValue = EvaluateText(text);
                if (!(dataValue is InvalidDataValue))
                {
                    // The display name comes from the syntax element's own ToString, which can
                    // differ from the text that was evaluated.
                    string displayName = expression.ToString();
                    var internalCacheValues = new Dictionary<CacheKey, OzValue>();
                    // Entries are first collected in a separate dictionary so the same set can be
                    // both memoized and merged into the result.
                    AddValueAndChildrenToCache(stateGuid, internalCacheValues, method, methodIdentifier, expression.Span, displayName, dataValue, null, ChildrenLevelDeep);
                    allMethodNotLiteralExpressions[text] = internalCacheValues;
                    cacheValues.AddRange(internalCacheValues);
                }
            }
        }

        /// <summary>
        /// Converts the values already presented by visible expression view models into cache
        /// entries, without evaluating anything.
        /// </summary>
        private void AddPredictExpressions(Guid stateGuid, Dictionary<CacheKey, OzValue> cacheValues, BaseMethodDeclarationSyntax method, string methodIdentifier)
        {
            foreach (var completeExpressionViewModel in _repository.GetVisibleViewModels())
            {
                // View models whose visualized syntax lies outside the current method are skipped.
                if (!method.Contains(completeExpressionViewModel.ExpressionBeingVisualized)) continue;
                // A local declaration first gets an extra entry keyed on the variable name, then
                // the presented values below are added as well.
                AddSpecialCaseLocalDeclaration(stateGuid, cacheValues, method, methodIdentifier, completeExpressionViewModel);
                foreach (var expressionWithValue in completeExpressionViewModel.ValuesPresented)
                {
                    // Each presented value is keyed by the span of its own expression and named by
                    // that expression's text.
                    AddValueAndChildrenToCache(stateGuid, cacheValues, method, methodIdentifier, expressionWithValue.Expression.Span, ((object)expressionWithValue.Expression).ToString(),
                        expressionWithValue.Value, null, ChildrenLevelDeep);
                }
            }
        }

        /// <summary>
        /// Adds an entry for a local declaration's variable name, carrying the value of its
        /// initializer.
        /// </summary>
        private void AddSpecialCaseLocalDeclaration(Guid stateGuid, Dictionary<CacheKey, OzValue> cacheValues, BaseMethodDeclarationSyntax method, string methodIdentifier,
            CompleteExpressionViewModel completeExpressionViewModel)
        {
            if (!(completeExpressionViewModel.ExpressionBeingVisualized is LocalDeclarationStatementSyntax))
            {
                // Local declarations/assignment doesn't show value being assigned when predicted...rather it shows the type
                return;
            }

            // Only the first declarator is used, so for `var a = 1, b = 2;` only a gets an entry.
            VariableDeclaratorSyntax variableDeclaratorSyntax = completeExpressionViewModel.ExpressionBeingVisualized.DescendantNodesAndSelf().OfType<VariableDeclaratorSyntax>().FirstOrDefault();
            if (variableDeclaratorSyntax != null)
            {
                // The identifier's parent is the declarator itself, so the search below stays
                // inside this one variable.
                SyntaxNode localDeclaration = variableDeclaratorSyntax.Identifier.Parent;
                TextSpan textSpan = variableDeclaratorSyntax.Identifier.Span;
                string displayName = variableDeclaratorSyntax.Identifier.ToString();
                // LocalDeclarationStatementSyntax -> VariableDeclarationSyntax -> Variables<VariableDeclaratorSyntax> -> Initializer<EqualsValueClauseSyntax> -> Value<ExpressionSyntax>
                ExpressionSyntax expressionSyntax = localDeclaration.DescendantNodesAndSelf().OfType<EqualsValueClauseSyntax>().FirstOrDefault()?.Value;
                if (expressionSyntax != null)
                {
                    // The value comes from the view model's presented value for the initializer
                    // expression, not from a new evaluation.
                    IDataValue dataValue = completeExpressionViewModel.GetExpressionViewModelFor(expressionSyntax).ExpressionWithValue.Value;

                    AddValueAndChildrenToCache(stateGuid, cacheValues, method, methodIdentifier, textSpan, displayName, dataValue, null, ChildrenLevelDeep);
                }
            }
        }

        /// <summary>
        /// Recursively stores a value and its data members, all under the same span, with each
        /// child keyed by its parent's internal name.
        /// </summary>
        private void AddValueAndChildrenToCache(Guid stateGuid, Dictionary<CacheKey, OzValue> cacheValues, BaseMethodDeclarationSyntax method, string methodIdentifier, TextSpan textSpan,
            string displayName, IDataValue dataValue, string parentInternalName, int childrenLevelDeep)
        {
            CacheKey cacheKey = CreateCacheKey(stateGuid, method, methodIdentifier, textSpan, dataValue, parentInternalName);
            // A null display name, passed for children, keeps the value's own name; otherwise the
            // value is renamed before conversion.
            OzValue ozValue = displayName == null ? OzConvertAdvanced.ToOzValue(dataValue) : OzConvertAdvanced.ToOzValue(dataValue.ChangeDisplayName(displayName));
            cacheValues.Add(cacheKey, ozValue);
            // Recursion continues only while the value has members and the remaining depth is
            // above 1.
            if (dataValue.HasDataMembers && childrenLevelDeep > 1)
            {
                // Members are enumerated from an array taken before recursing.
                foreach (var childValue in dataValue.DataMembers.ToArray())
                {
                    AddValueAndChildrenToCache(stateGuid, cacheValues, method, methodIdentifier, textSpan, null, childValue, dataValue.InternalName, childrenLevelDeep - 1);
                }
            }
        }

        /// <summary>
        /// Builds the key from the state, method identifier, span normalized against the method
        /// node, and the value's own and parent internal names.
        /// </summary>
        private CacheKey CreateCacheKey(Guid stateGuid, BaseMethodDeclarationSyntax method, string methodIdentifier, TextSpan textSpan, IDataValue dataValue, string parentInternalName)
        {
            return new CacheKey
            {
                TextSpan = textSpan.ToNormalizedOzTextSpan((SyntaxNode)method),
                StateGuid = stateGuid,
                InternalName = dataValue.InternalName,
                MethodIdentifier = methodIdentifier,
                ParentInternalName = parentInternalName
            };
        }

        /// <summary>
        /// Any exception from the evaluator becomes an InvalidDataValue, which
        /// AddNonPredictExpressions treats as "no value" and skips.
        /// </summary>
        private IDataValue EvaluateText(string text)
        {
            IDataValue result;
            try
            {
                result = _vsSdkExpressionEvaluator.EvaluateExpression(text, 1000U, false, false, false);
            }
            catch (Exception)
            {
                result = new InvalidDataValue("", "", "", false, false, false, false, null);
            }

            return result;
        }
    }
}
