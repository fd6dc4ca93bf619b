/*
 * Rewrites a fluent LINQ-style call chain so that each accepted call runs through static tracing
 * helpers on P_F_A.FlowTracer, each tagged with a running operation index and the
 * traceOriginalItem flag. VisitInvocationExpression asks FluentExpressionSyntaxRewriterAssertion
 * whether a node belongs to the chain and lets the base rewriter rewrite inner calls first. It
 * then turns the instance call into a static call on the method's containing type and picks a
 * wrapper by the method's kind. The source collection found at construction gets its own wrapper,
 * and the topmost call is further wrapped in ClearAll and FormatIndexes.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
    public class FlowTracerSyntaxRewriter : CSharpSyntaxRewriter
    {
        private const string GlobalPrefix = "global::";
        private const string TraceExtensionsNameSpace = "P_F_A";
        private const string TraceExtensionsClass = "FlowTracer";
        private const string TraceOperatorMethod = "TraceOperator";

        private readonly FluentExpressionSyntaxRewriterAssertion _rewriterAssertion;
        private readonly InvocationExpressionSyntax _fluentExpressionSyntax;
        private readonly SemanticModel _model;
        private readonly bool _traceOriginalItem;

        /// <summary>
        /// Next index given to a tracing call; each wrap method uses the current value and then
        /// increments it. It is never reset, so visiting again continues the numbering. Because
        /// receivers are rewritten before their callers, indexes rise from the source toward the
        /// end of the chain.
        /// </summary>
        private int _operationIndex;
        /// <summary>
        /// Compared by reference against rewritten nodes, so a match needs the very same node
        /// instance that SourceCollectionFinder returned.
        /// </summary>
        private readonly SyntaxNode _sourceCollectionSyntaxNode;

        public FlowTracerSyntaxRewriter(InvocationExpressionSyntax fluentExpressionSyntax, SemanticModel model, bool traceOriginalItem = false)
        {
            _rewriterAssertion = new FluentExpressionSyntaxRewriterAssertion(fluentExpressionSyntax, model);
            _fluentExpressionSyntax = fluentExpressionSyntax;
            _model = model;
            _traceOriginalItem = traceOriginalItem;

            var sourceCollectionFinder = new SourceCollectionFinder(fluentExpressionSyntax, model);
            _sourceCollectionSyntaxNode = sourceCollectionFinder.FindSourceCollection(false);
        }

        /// <summary>
        /// Rewrites bottom-up: base.VisitInvocationExpression first rewrites nested invocations,
        /// including the receiver chain, and only that result is wrapped here. Rejected nodes come
        /// back untouched along with their whole subtree.
        /// </summary>
        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax invocationNode)
        {
            if (!_rewriterAssertion.NodeShouldBeVisited(invocationNode))
                return invocationNode;

            var invocationExpressionAfterWrapping = base.VisitInvocationExpression(invocationNode) as InvocationExpressionSyntax;
            if (invocationExpressionAfterWrapping == null)
                return null;

            // A call that is itself the source collection is only wrapped as a source and is not
            // turned into a static call.
            if (invocationExpressionAfterWrapping == _sourceCollectionSyntaxNode)
                return WrapSourceInvocation(invocationExpressionAfterWrapping);

            // A call with no member access receiver cannot become a static extension call, so it
            // is returned as rewritten.
            if (!(invocationExpressionAfterWrapping.Expression is MemberAccessExpressionSyntax memberAccessExpression))
                return invocationExpressionAfterWrapping;

            // Parentheses are peeled only for the comparison; the source wrapper still receives
            // the expression with its parentheses.
            var innerExpression = RoslynSyntaxExtensions.UnwrapParenthesis<ExpressionSyntax>(memberAccessExpression.Expression);
            if (innerExpression == _sourceCollectionSyntaxNode)
                innerExpression = WrapSourceInvocation(memberAccessExpression.Expression);

            // The original node is passed along because the semantic model resolves only nodes of
            // its own tree, and the top-level check compares against the original expression.
            return WrapInvocationExpression(invocationNode, memberAccessExpression, innerExpression);
        }

        /// <summary>
        /// Turns receiver.Method(args) into global::Type.Method(receiver, args) and wraps it. For
        /// example, with index 1 and flag false, x.Where(p) becomes
        /// P_F_A.FlowTracer.TraceOperator(global::System.Linq.Enumerable.Where(x, p), 1, false).
        /// </summary>
        private SyntaxNode WrapInvocationExpression(InvocationExpressionSyntax invocationNode, MemberAccessExpressionSyntax memberAccessExpression, ExpressionSyntax innerExpression)
        {
            var methodName = memberAccessExpression.Name;
            var methodSymbol = _model.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;

            var methodContainingType = methodSymbol.ContainingType.ToDisplayString();
            // Calls from these two extension classes are retargeted to System.Linq.Enumerable, so
            // they also reach the Enumerable-specific branches below.
            if (methodContainingType == "System.Linq.ImmutableArrayExtensions" || methodContainingType == "System.Data.EnumerableRowCollectionExtensions")
                methodContainingType = "System.Linq.Enumerable";

            var fixedMemberAccessExpression = SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.IdentifierName(GlobalPrefix + methodContainingType), SyntaxFactory.IdentifierName(methodName.ToFullString()));
            ExpressionSyntax wrappedRelayExpressionSyntax = null;
            if (methodContainingType == "System.Linq.Enumerable" && methodName.ToString() == "ToDictionary")
            {
                // The rewritten receiver becomes the first argument, followed by the call's
                // original arguments. ToDictionary is traced through a lambda by
                // TraceOperatorWithFunc.
                var fixedArgumentsList = SyntaxFactory.Argument(innerExpression).Enumerate().Union(invocationNode.ArgumentList.Arguments);
                var fixedInvocationExpression = SyntaxFactory.InvocationExpression(fixedMemberAccessExpression, SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(fixedArgumentsList)));
                wrappedRelayExpressionSyntax = WrapMethodInvocationWithFunc(fixedInvocationExpression, methodSymbol);
            }
            else if (methodContainingType == "System.Linq.Enumerable" && IsMethodReturnTypeImplementICollection(methodSymbol))
            {
                // Enumerable methods whose return type implements ICollection<T> go into a lambda
                // for TraceEagerOperatorWithFunc.
                var fixedArgumentsList = SyntaxFactory.Argument(innerExpression).Enumerate().Union(invocationNode.ArgumentList.Arguments);
                var fixedInvocationExpression = SyntaxFactory.InvocationExpression(fixedMemberAccessExpression, SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(fixedArgumentsList)));
                wrappedRelayExpressionSyntax = WrapEagerMethodInvocationWithFunc(fixedInvocationExpression, methodSymbol);
            }
            else
            {
                var fixedArgumentsList = SyntaxFactory.Argument(innerExpression).Enumerate().Union(invocationNode.ArgumentList.Arguments);
                var fixedInvocationExpression = SyntaxFactory.InvocationExpression(fixedMemberAccessExpression, SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(fixedArgumentsList)));
                // The four ordering methods get dedicated Trace helpers; every other call goes
                // through WrapMethodInvocation.
                if (IsOrderedEnumerable(fixedMemberAccessExpression))
                    wrappedRelayExpressionSyntax = WrapEnumerableOrderedInvocation(fixedInvocationExpression, methodSymbol);
                else
                    wrappedRelayExpressionSyntax = WrapMethodInvocation(fixedInvocationExpression, methodSymbol);
            }

            // Only the topmost call is wrapped this way: ClearAll is passed as the first argument,
            // and FormatIndexes receives the whole traced chain as a lambda.
            if (invocationNode == _fluentExpressionSyntax)
                return SyntaxFactory.ParseExpression("P_F_A.FlowTracer.FormatIndexes(P_F_A.FlowTracer.ClearAll(), () => " + wrappedRelayExpressionSyntax.ToFullString() + ")");

            return wrappedRelayExpressionSyntax;
        }

        private bool IsOrderedEnumerable(SyntaxNode memberAccessExpression)
        {
            var methodFullName = memberAccessExpression.ToFullString();
            if (methodFullName.StartsWith(GlobalPrefix))
                methodFullName = methodFullName.Remove(0, GlobalPrefix.Length);

            return methodFullName == "System.Linq.Enumerable.OrderBy" ||
                   methodFullName == "System.Linq.Enumerable.OrderByDescending" ||
                   methodFullName == "System.Linq.Enumerable.ThenBy" ||
                   methodFullName == "System.Linq.Enumerable.ThenByDescending";
        }

        /// <summary>
        /// Builds the call as text, e.g. OrderBy with arguments xs and k at index 2 and flag false
        /// gives P_F_A.FlowTracer.TraceOrderBy(xs,k,2, false).
        /// </summary>
        private ExpressionSyntax WrapEnumerableOrderedInvocation(InvocationExpressionSyntax invocationExpressionAfterWrapping, IMethodSymbol methodSymbol)
        {
            var methodName = methodSymbol.Name;
            var argsList = invocationExpressionAfterWrapping.ArgumentList;
            var argsPart = "(";
            foreach (var argument in argsList.Arguments)
            {
                argsPart += argument.ToFullString();
                argsPart += ",";
            }

            // bool.ToString yields True or False, so ToLower is needed to form a valid C# literal.
            argsPart += string.Format("{0}, {1})", _operationIndex, _traceOriginalItem.ToString().ToLower());
            var wrappingCode = TraceExtensionsNameSpace + "." + TraceExtensionsClass  + ".Trace" + methodName + argsPart;
            _operationIndex++;
            return SyntaxFactory.ParseExpression(wrappingCode);
        }

        private ExpressionSyntax WrapSourceInvocation(SyntaxNode node)
        {
            var wrappingCode = string.Format("{0}.{1}.TraceOperatorWithFunc(() => {2}, {3}, {4})", TraceExtensionsNameSpace, TraceExtensionsClass, node, _operationIndex, _traceOriginalItem.ToString().ToLower());
            _operationIndex++;
            return SyntaxFactory.ParseExpression(wrappingCode);
        }

        /// <summary>
        /// Calls returning IEnumerable&lt;T&gt; are passed directly to TraceOperator. Void calls go
        /// into a lambda for TraceOperatorWithAction, and calls with any other result go into a
        /// lambda for TraceOperator.
        /// </summary>
        private ExpressionSyntax WrapMethodInvocation(ExpressionSyntax expressionAfterWrapping, IMethodSymbol methodSymbol)
        {
            var wrappingCode = string.Format("{0}.{1}.{2}({3}, {4}, {5})", TraceExtensionsNameSpace, TraceExtensionsClass, TraceOperatorMethod, expressionAfterWrapping, _operationIndex, _traceOriginalItem.ToString().ToLower());
            if (methodSymbol.ReturnsVoid)
                wrappingCode = string.Format("{0}.{1}.{2}(() => {3}, {4}, {5})", TraceExtensionsNameSpace, TraceExtensionsClass, "TraceOperatorWithAction", expressionAfterWrapping, _operationIndex, _traceOriginalItem.ToString().ToLower());
            else if (!IsReturnTypeImplementIEnumerableOfT(methodSymbol))
                wrappingCode = string.Format("{0}.{1}.{2}(() => {3}, {4}, {5})", TraceExtensionsNameSpace, TraceExtensionsClass, TraceOperatorMethod, expressionAfterWrapping, _operationIndex, _traceOriginalItem.ToString().ToLower());

            var newSyntax = SyntaxFactory.ParseExpression(wrappingCode);
            _operationIndex++;
            return newSyntax;
        }

        private ExpressionSyntax WrapMethodInvocationWithFunc(ExpressionSyntax expressionAfterWrapping, IMethodSymbol methodSymbol)
        {
            var wrappingCode = string.Format("{0}.{1}.TraceOperatorWithFunc(() => {2}, {3}, {4})", TraceExtensionsNameSpace, TraceExtensionsClass, expressionAfterWrapping, _operationIndex, _traceOriginalItem.ToString().ToLower());
            var newSyntax = SyntaxFactory.ParseExpression(wrappingCode);
            _operationIndex++;
            return newSyntax;
        }

        private ExpressionSyntax WrapEagerMethodInvocationWithFunc(ExpressionSyntax expressionAfterWrapping, IMethodSymbol methodSymbol)
        {
            var wrappingCode = string.Format("{0}.{1}.TraceEagerOperatorWithFunc(() => {2}, {3}, {4})", TraceExtensionsNameSpace, TraceExtensionsClass, expressionAfterWrapping, _operationIndex, _traceOriginalItem.ToString().ToLower());
            var newSyntax = SyntaxFactory.ParseExpression(wrappingCode);
            _operationIndex++;
            return newSyntax;
        }

        /// <summary>
        /// Checks the unconstructed definition's return type, e.g. IEnumerable&lt;TSource&gt; for
        /// Where, and then its interfaces.
        /// </summary>
        private bool IsReturnTypeImplementIEnumerableOfT(IMethodSymbol methodSymbol)
        {
            if (methodSymbol.OriginalDefinition.ReturnType.IsGenericIEnumerable())
                return true;

            return methodSymbol.OriginalDefinition.ReturnType.AllInterfaces.Any(i => i.IsGenericIEnumerable());
        }

        private bool IsMethodReturnTypeImplementICollection(IMethodSymbol methodSymbol)
        {
            // Without a return type symbol the answer is false; otherwise a match among all
            // interfaces of the definition's return type decides.
            if (!(methodSymbol.OriginalDefinition.ReturnType is ITypeSymbol methodReturnSymbol))
                return false;

            return methodReturnSymbol.AllInterfaces.Any(i => i.ImplementsInterface(typeof(ICollection<>)));
        }
    }

}
