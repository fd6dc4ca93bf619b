/*
 * Rewrites a fluent call chain so that each step runs through wrapper extensions in the P_F_A
 * namespace and carries an OperatorLambdaMetaData holding a step index and an operator name. The
 * source collection is wrapped first with WrapSource, and each supported LINQ or collection-taking
 * extension call is then wrapped on top of the already-rewritten receiver. The root invocation is
 * also placed inside a BuildGraph lambda. Because children are rewritten before their parent,
 * indices count upward from the innermost call. The maps filled during the visit link each
 * original node to its index, its wrapped form and its name node for later queries.
 */
using System;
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
    public class FlowGraphSyntaxRewriter : CSharpSyntaxRewriter
    {
        private const string WrapExtensionsNameSpace = "P_F_A";
        private const string WrapExtensionsClass = "EnumerableWrapperExtensions";
        private const string NewOperatorLambdaMetaDataFullName = "new " + WrapExtensionsNameSpace + ".OperatorLambdaMetaData";
        private const string WrapPrefix = "Wrap";
        private const string BuildGraphExtensionName = "BuildGraph";


        private readonly InvocationExpressionSyntax _fluentExpressionSyntax;
        private readonly SemanticModel _model;
        /// <summary>
        /// Next step index, incremented once per wrapped node. The nested LINQ wrapper reads it
        /// too, so the index embedded in the metadata is the same one that MapExtensionWrapper
        /// stores.
        /// </summary>
        int _operationIndex = 0;

        /// <summary>
        /// Keyed by original (pre-rewrite) nodes. The value pairs the step index with the rewritten
        /// node. Dictionary.Add throws if the same node is wrapped twice.
        /// </summary>
        private readonly Dictionary<SyntaxNode, Tuple<int, SyntaxNode>> _mapOriginalExtensionWrapper =
            new Dictionary<SyntaxNode, Tuple<int, SyntaxNode>>();

        /// <summary>
        /// Maps each original node to the node naming it: the method name for operators, or the
        /// source node itself.
        /// </summary>
        private readonly Dictionary<SyntaxNode, SyntaxNode> _mapOriginalExpresionToNameToken =
            new Dictionary<SyntaxNode, SyntaxNode>();

        private readonly FluentExpressionSyntaxRewriterAssertion _rewriterAssertion;
        private InvocationExpressionSyntax _buildGraphNode;
        private readonly SyntaxNode _sourceCollectionSyntaxNode;

        public FlowGraphSyntaxRewriter(InvocationExpressionSyntax fluentExpressionSyntax, SemanticModel model)
        {
            _rewriterAssertion = new FluentExpressionSyntaxRewriterAssertion(fluentExpressionSyntax, model);
            _fluentExpressionSyntax = fluentExpressionSyntax;
            _model = model;
            var sourceCollectionFinder = new SourceCollectionFinder(fluentExpressionSyntax, model);
            // Located once against the original tree. Visits compare against this instance by
            // reference.
            _sourceCollectionSyntaxNode = sourceCollectionFinder.FindSourceCollection(false);
        }

        public IEnumerable<SyntaxNode> ExtensionsByIndex
        {
            get
            {
                // Returns the original nodes in step order. For `list.Where(f).Select(g)` this is
                // list (0), the Where call (1) and the Select call (2).
                return _mapOriginalExtensionWrapper.Keys.Select(k => new
                {
                    Index = _mapOriginalExtensionWrapper[k].Item1,
                    Node = k
                }).OrderBy(r => r.Index).Select(r => r.Node);
            }
        }

        public InvocationExpressionSyntax BuildGraphNode
        {
            get { return _buildGraphNode; }
            private set

            {
                // The setter runs only for the root fluent expression, so a second assignment
                // means the same visitor has been used for another rewrite.
                if (_buildGraphNode != null)
                {
                    throw new ApplicationException("Only one InvocationExpressionSyntax can be wrapped using the visitor");
                }
                _buildGraphNode = value;
            }
        }


        public int GetOperationIndex(SyntaxNode node)
        {
            // Throws KeyNotFoundException for any node that was not wrapped. Lookups must use the
            // original node, not the rewritten one.
            return _mapOriginalExtensionWrapper[node].Item1;
        }

        public SyntaxNode GetWrappedOperation(SyntaxNode node)
        {
            return _mapOriginalExtensionWrapper[node].Item2;
        }

        public SyntaxNode GetNameNode(SyntaxNode syntaxNode)
        {
            return _mapOriginalExpresionToNameToken[syntaxNode];
        }

        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax invocationNode)
        {
            // A rejected node is returned as is, so none of its descendants are rewritten either.
            if (!_rewriterAssertion.NodeShouldBeVisited(invocationNode))
                return invocationNode;

            // Rewrites the receiver and arguments first. This is why inner steps receive smaller
            // indices than outer ones.
            var visited = base.VisitInvocationExpression(invocationNode) as InvocationExpressionSyntax;

            if (visited == null)
            {
                // If the base visit produced something other than an invocation, the method
                // returns null.
                return null;
            }

            if (visited == _sourceCollectionSyntaxNode)
            {
                return WrapSourceInvocation(visited);
            }

            var memberAccess = visited.Expression as MemberAccessExpressionSyntax;
            if (memberAccess == null)
            {
                // Plain method calls that are not member access keep their rewritten children but
                // are not wrapped themselves.
                return visited;
            }

            // The receiver is taken from the visited node, so it is already wrapped when it is an
            // earlier step of the chain.
            var castedExpression = memberAccess.Expression.UnwrapParenthesis<ExpressionSyntax>();
            if (castedExpression == _sourceCollectionSyntaxNode)
            {
                castedExpression = WrapSourceInvocation(castedExpression);
            }

            var linqFinder = new LinqEnumerableExtensionMethodFinder();
            // The semantic model covers only the original tree, so symbol queries use
            // invocationNode rather than the rewritten node. The original node is also the map
            // key.
            if (linqFinder.IsSupportedInvocation(invocationNode, _model))
            {
                var invocationExpressionSyntax = new FlowGraphLinqOperatorWrapper(this)
                    .WrapInvocationExpressionInCaseOfLinqOperators(
                        invocationNode,
                        memberAccess,
                        castedExpression);
                return MapExtensionWrapper(invocationNode, invocationExpressionSyntax, memberAccess.Name);
            }
            var methodFinder = new GenericExtensionMethodThatGetCollectionAndReturnCollectionFinder();
            if (methodFinder.IsSupportedInvocation(invocationNode, _model))
            {
                InvocationExpressionSyntax userDefinedOperator =
                    WrapInvocationExpressionInCaseOfUserDefinedOperator(
                        invocationNode,
                        memberAccess,
                        castedExpression);
                return MapExtensionWrapper(invocationNode, userDefinedOperator, memberAccess.Name);
            }

            return visited;
        }

        private InvocationExpressionSyntax WrapInvocationExpressionInCaseOfUserDefinedOperator(
            InvocationExpressionSyntax invocationExpression,
            MemberAccessExpressionSyntax memberAccessExpression,
            ExpressionSyntax innerExpression)
        {
            // The argument text comes from the original invocation, so any fluent calls inside the
            // arguments appear un-rewritten in the lambda.
            var arguments = invocationExpression.ArgumentList.Arguments.ToList();
            var operatorName = memberAccessExpression.Name;
            var symbolInfo =
                _model.GetSymbolInfo(invocationExpression).Symbol
                as IMethodSymbol;
            // The containing type is formatted into the string so that the extension can be called
            // as a static method with its full name.
            var className = symbolInfo.ContainingType;

            // Produces a one-parameter lambda that forwards its parameter as the first argument.
            // For `xs.Batch(3)` declared in MyExt, it becomes `p => global::MyExt.Batch(p, 3)`,
            // with the literal identifier standing in for p.
            var lambdaExpression = @"c1hksfs9aflhjdfsa => global::{0}.{1}(c1hksfs9aflhjdfsa";
            var argumentFormat = ", {0}";
            var paramNamesInLambda = string.Format(lambdaExpression, className, symbolInfo.Name);
            foreach (var argument in arguments)
            {
                paramNamesInLambda += string.Format(argumentFormat, argument.GetText());
            }

            paramNamesInLambda += ")";
            var lambdaSyntax =
                SyntaxFactory.ParseExpression(paramNamesInLambda)
                as SimpleLambdaExpressionSyntax;

            // The index is read before MapExtensionWrapper increments it, so the metadata and the
            // map entry agree.
            var newOperatorMetaData = SyntaxFactory.Argument(SyntaxFactory.ParseExpression($"{NewOperatorLambdaMetaDataFullName}({_operationIndex}, \"{operatorName}\")"));
            var wrapExtensionName = SyntaxFactory.IdentifierName("WrapCustomOperatorThatReturnOneItem");

            // The wrapper is chosen by return shape: a void method gets WithAction, an
            // IEnumerable<T> return gets WrapCustomOperator, and anything else keeps the
            // single-item variant.
            if (symbolInfo.ReturnsVoid)
            {
                wrapExtensionName = SyntaxFactory.IdentifierName("WrapCustomOperatorWithAction");
            }
            else if (FluentInvocationExpressionSyntaxHelpers.IsReturnTypeImplementIEnumerableOfT(invocationExpression, _model))
            {
                wrapExtensionName = SyntaxFactory.IdentifierName("WrapCustomOperator");
            }

            var wrapInvocation = SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.IdentifierName(WrapExtensionsNameSpace),
                    SyntaxFactory.Token(SyntaxKind.DotToken),
                    SyntaxFactory.IdentifierName(WrapExtensionsClass)),
                SyntaxFactory.Token(SyntaxKind.DotToken),
                wrapExtensionName);
            // The final call is Wrap…(receiver, lambda, metadata), in that order.
            var argumentList = SyntaxFactory
                .ArgumentList(SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(innerExpression)))
                .AddArguments(SyntaxFactory.Argument(lambdaSyntax))
                .AddArguments(newOperatorMetaData);
            var visitedInvocation = SyntaxFactory.InvocationExpression(wrapInvocation, argumentList);
            return visitedInvocation;
        }

        private ExpressionSyntax WrapSourceInvocation(SyntaxNode node)
        {
            // For example, `P_F_A.EnumerableWrapperExtensions.WrapSource(list, new
            // P_F_A.OperatorLambdaMetaData(0, "Source"))` when the counter is still 0.
            var sourceWrap = SyntaxFactory.ParseExpression(
                $"{WrapExtensionsNameSpace}.{WrapExtensionsClass}.{WrapPrefix}Source({node}, {NewOperatorLambdaMetaDataFullName}({_operationIndex}, \"Source\"))");
            _operationIndex++;
            // The map records index 0 for the source regardless of the counter, so the source
            // sorts first in ExtensionsByIndex.
            _mapOriginalExtensionWrapper.Add(node, new Tuple<int, SyntaxNode>(0, sourceWrap));
            _mapOriginalExpresionToNameToken.Add(node, node);
            return sourceWrap;
        }

        private SyntaxNode MapExtensionWrapper(
            InvocationExpressionSyntax originalInvocationNode,
            InvocationExpressionSyntax invocationExpressionAfterWrapping,
            SimpleNameSyntax simpleNameSyntax)
        {
            // Only the root of the chain receives the BuildGraph decoration, and only it assigns
            // BuildGraphNode. Both branches add the map entries and advance the counter in the
            // same way.
            if (originalInvocationNode == _fluentExpressionSyntax)
            {
                BuildGraphNode = DecorateWithBuildGraphIfNeeded(invocationExpressionAfterWrapping);
                // The stored wrapped node is the BuildGraph call, not the bare wrapper, so
                // GetWrappedOperation on the root returns the decorated form.
                _mapOriginalExtensionWrapper.Add(
                    originalInvocationNode,
                    new Tuple<int, SyntaxNode>(_operationIndex, BuildGraphNode));
                _mapOriginalExpresionToNameToken.Add(originalInvocationNode, simpleNameSyntax);
                _operationIndex++;
                return BuildGraphNode;
            }
            _mapOriginalExtensionWrapper.Add(
                originalInvocationNode,
                new Tuple<int, SyntaxNode>(_operationIndex, invocationExpressionAfterWrapping));
            _mapOriginalExpresionToNameToken.Add(originalInvocationNode, simpleNameSyntax);
            _operationIndex++;
            return invocationExpressionAfterWrapping;
        }

        InvocationExpressionSyntax DecorateWithBuildGraphIfNeeded(InvocationExpressionSyntax invocationNode)
        {
            // Both wrapping paths build a member-access call, so for them the decoration goes
            // ahead. Any other invocation shape is returned undecorated.
            if (!(invocationNode.Expression is MemberAccessExpressionSyntax)) return invocationNode;
            var memberAccessExpression = SyntaxFactory.MemberAccessExpression(
                SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.IdentifierName(WrapExtensionsNameSpace),
                    SyntaxFactory.IdentifierName(WrapExtensionsClass)),
                SyntaxFactory.IdentifierName(BuildGraphExtensionName));

            // The wrapped chain is printed to text and re-parsed as the body of a parameterless
            // lambda, giving `P_F_A.EnumerableWrapperExtensions.BuildGraph(() => …)`.
            var lambda = SyntaxFactory.ParseExpression("() => " + invocationNode.ToFullString());
            return SyntaxFactory.InvocationExpression(
                memberAccessExpression,
                SyntaxFactory.ArgumentList(SyntaxFactory.SeparatedList(new[]
                {
                    SyntaxFactory.Argument(lambda)
                })));
        }


        /// <summary>
        /// Builds the wrapper call for supported LINQ operators. It shares the outer rewriter's
        /// counter so that indices stay in sequence.
        /// </summary>
        private class FlowGraphLinqOperatorWrapper
        {
            private readonly FlowGraphSyntaxRewriter _flowGraphSyntaxRewriter;

            public FlowGraphLinqOperatorWrapper(FlowGraphSyntaxRewriter flowGraphSyntaxRewriter)
            {
                _flowGraphSyntaxRewriter = flowGraphSyntaxRewriter;
            }

            public InvocationExpressionSyntax WrapInvocationExpressionInCaseOfLinqOperators(
                InvocationExpressionSyntax originalInvocationNode,
                MemberAccessExpressionSyntax memberAccessExpression,
                ExpressionSyntax innerExpression)
            {
                var operatorName = memberAccessExpression.Name;
                var wrapMemberAccess = SyntaxFactory.MemberAccessExpression(
                    SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.MemberAccessExpression(
                        SyntaxKind.SimpleMemberAccessExpression,
                        SyntaxFactory.IdentifierName(WrapExtensionsNameSpace),
                        SyntaxFactory.IdentifierName(WrapExtensionsClass)),
                    SyntaxFactory.IdentifierName(WrapPrefix + operatorName));
                // Uses the same index that MapExtensionWrapper will store immediately afterwards.
                var newOperatorMetaData = SyntaxFactory.Argument(SyntaxFactory.ParseExpression($"{NewOperatorLambdaMetaDataFullName}({_flowGraphSyntaxRewriter._operationIndex}, \"{operatorName}\")"));
                // The argument order is the rewritten receiver, then the original call's
                // arguments, then the metadata. Union keeps this first-seen order.
                IEnumerable<ArgumentSyntax> arguments =
                    SyntaxFactory.Argument(innerExpression)
                        .Enumerate()
                        .Union(originalInvocationNode.ArgumentList
                            .Arguments);
                var visitedInvocation = SyntaxFactory.InvocationExpression(
                    wrapMemberAccess,
                    SyntaxFactory.ArgumentList(
                        SyntaxFactory.SeparatedList(arguments.Union(newOperatorMetaData.Enumerate()))));
                return visitedInvocation;
            }
        }
    }
}
