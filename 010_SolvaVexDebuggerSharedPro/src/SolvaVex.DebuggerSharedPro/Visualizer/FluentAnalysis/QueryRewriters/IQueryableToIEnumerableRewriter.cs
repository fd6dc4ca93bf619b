/*
 * Rewrites a LINQ method chain so that its innermost IQueryable source is loaded with
 * Take(100000).ToList() before the rest of the chain runs, which turns the later calls into
 * in-memory ones. Rewrite tags every node of a copy with a fresh annotation recorded in
 * MapToOriginalNodes. It then marks and wraps the source part and fills the two public maps,
 * linking the rewritten nodes back to original nodes or to values from maps passed in.
 * IsRewriteRequired can be called first to skip chains that have no IQueryable source or that
 * already call ToList or ToArray. Fields carry state between calls: MapToOriginalNodes and the
 * public maps keep growing.
 */
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters
{
    public class IQueryableToIEnumerableRewriter
    {
        public const string AnnotationNodeInfoKind = "NodeInfo";
        /// <summary>
        /// Row cap passed to Take in the generated call, which limits how many rows ToList pulls
        /// in.
        /// </summary>
        public const int TAKE_ROWS_NUM = 100000;

        private readonly SemanticModel _model;

        /// <summary>
        /// Keyed by nodes of the rewritten tree and filled by CreateFluentAndLambdaMapping; it is
        /// never cleared, so entries from earlier Rewrite calls stay.
        /// </summary>
        public Dictionary<SyntaxNode, NodeInfo> FluentToComprehensionMap { get; } =
            new Dictionary<SyntaxNode, NodeInfo>();

        public Dictionary<SyntaxNode, NodeInfo> FluentLambdaToComprehensionNodeMap { get; } =
            new Dictionary<SyntaxNode, NodeInfo>();

        /// <summary>
        /// Each annotation made by MapNodesToOriginalNodes maps to the input-tree node it was
        /// copied from; lookups compare nodes by reference.
        /// </summary>
        private Dictionary<SyntaxAnnotation, SyntaxNode> MapToOriginalNodes = new Dictionary<SyntaxAnnotation, SyntaxNode>();
        /// <summary>
        /// Replaced on each Rewrite call; it marks the one node that GetLeftPart later finds in
        /// each new tree.
        /// </summary>
        private SyntaxAnnotation _leftPartAnnotation;
        /// <summary>
        /// Set on every Rewrite call; when it is null, fresh NodeInfo entries are built instead of
        /// copying existing values.
        /// </summary>
        private Dictionary<SyntaxNode, NodeInfo> _existingFluentToComprehensionMap;
        private Dictionary<SyntaxNode, NodeInfo> _existingFluentLambdaToComprehensionNodeMap;

        public IQueryableToIEnumerableRewriter(SemanticModel model)
        {
            _model = model;
        }

        internal bool IsRewriteRequired(SyntaxNode node)
        {
            ExpressionSyntax leftmostIQueryable = GetLeftmostIQueryable(node);

            if (leftmostIQueryable == null)
                return false;

            // Walks up from the source through every enclosing member access, skipping any whose
            // parent is node itself, so a ToList or ToArray above the source counts as already
            // materialized.
            bool containsToListOrToArrayInvocation = leftmostIQueryable.Ancestors()
                .OfType<MemberAccessExpressionSyntax>()
                .Where(candidate => candidate.Parent != node)
                .Any(memberAccess => memberAccess.Name.Identifier.ToString() == "ToList" || memberAccess.Name.Identifier.ToString() == "ToArray");

            if (containsToListOrToArrayInvocation)
                return false;

            return true;
        }

        public SyntaxNode Rewrite(SyntaxNode node, Dictionary<SyntaxNode, NodeInfo> existingFluentToComprehensionMap, Dictionary<SyntaxNode, NodeInfo> existingFluentLambdaToComprehensionNodeMap)
        {
            // Non-invocations come back unchanged and leave all state untouched.
            if (!(node is InvocationExpressionSyntax))
                return node;

            _existingFluentToComprehensionMap = existingFluentToComprehensionMap;

            _existingFluentLambdaToComprehensionNodeMap = existingFluentLambdaToComprehensionNodeMap;

            // The left part is found in the input tree and then located in the annotated copy
            // through MapToOriginalNodes, because the two trees share no node references.
            SyntaxNode mappedNode = MapNodesToOriginalNodes(node);

            ExpressionSyntax leftPartWithoutToList = GetLeftmostIQueryable(node);

            mappedNode = AnnotateLeftPart(mappedNode, leftPartWithoutToList);

            // Each ReplaceNode returns a new tree, so the left part is found again by its
            // annotation instead of by an old reference.
            ExpressionSyntax leftPartWithAddedToList = GenerateWithToList(mappedNode);

            mappedNode = ReplaceLeftPartWithAddedToList(mappedNode, leftPartWithAddedToList);

            CreateFluentAndLambdaMapping(mappedNode);

            return mappedNode;
        }


        private void CreateFluentAndLambdaMapping(SyntaxNode parentNode)
        {
            if (_existingFluentToComprehensionMap != null)
            {
                foreach (var node in parentNode.DescendantNodesAndSelf())
                {
                    ChangeExistingFluentAndLambdaMapping(node);
                }
            }
            else
            {
                foreach (var node in parentNode.DescendantNodesAndSelf())
                {
                    CreateNewFluentAndLambdaMapping(node);
                }
            }
        }

        private void CreateNewFluentAndLambdaMapping(SyntaxNode node)
        {
            SyntaxNode originalNode = FindOriginalNodeInMap(node);
            if (originalNode != null)
            {
                // Nodes without a NodeInfo annotation are skipped here, but a lambda is still
                // added below with a null original node.
                FluentToComprehensionMap[node] = new NodeInfo(originalNode);
            }

            if (node is LambdaExpressionSyntax)
            {
                FluentLambdaToComprehensionNodeMap[node] = new NodeInfo(originalNode);
            }
        }

        private void ChangeExistingFluentAndLambdaMapping(SyntaxNode node)
        {
            ChangeExistingFluentMapping(node);

            if (node is LambdaExpressionSyntax lambdaExpressionSyntax)
            {
                ChangeExistingFluentLambdaMapping(lambdaExpressionSyntax);
            }
        }

        private void ChangeExistingFluentMapping(SyntaxNode node)
        {
            SyntaxNode originalNode = FindOriginalNodeInMap(node);

            // Keys come from another tree, so matching uses structural equivalence instead of
            // reference; SingleOrDefault throws if more than one key is equivalent.
            SyntaxNode mappingKey = _existingFluentToComprehensionMap.Keys
                .Where(k => SyntaxFactory.AreEquivalent(k, originalNode, null)).SingleOrDefault();

            if (mappingKey == null)
                return;

            var value = _existingFluentToComprehensionMap[mappingKey];
            FluentToComprehensionMap[node] = value;
        }

        private void ChangeExistingFluentLambdaMapping(LambdaExpressionSyntax node)
        {
            // An existing lambda key matches when the first "LambdaAnnontation" annotation in its
            // subtree has the same Data as the one on the new lambda itself.
            SyntaxNode mappingKey = _existingFluentLambdaToComprehensionNodeMap.Keys
                .Where(existingLambda =>
                {
                    var annotation = FindLambdaAnnotationInDescendantNodesOrSelf(existingLambda);
                    if (annotation == null)
                        return false;

                    return (node as SyntaxNode).GetAnnotations("LambdaAnnontation").SingleOrDefault()?.Data == annotation.Data;
                })
                .SingleOrDefault();

            if (mappingKey == null)
                return;

            var value = _existingFluentLambdaToComprehensionNodeMap[mappingKey];
            FluentLambdaToComprehensionNodeMap[node] = value;
        }

        private static SyntaxAnnotation FindLambdaAnnotationInDescendantNodesOrSelf(SyntaxNode parentNode)
        {
            // The search is pre-order, so the node itself wins over any annotated descendant.
            var lambdaNode = parentNode.DescendantNodesAndSelf()
                .FirstOrDefault(node => node.HasAnnotations("LambdaAnnontation"));
            if (lambdaNode == null)
                return null;

            return lambdaNode.GetAnnotations("LambdaAnnontation").FirstOrDefault();
        }

        private SyntaxNode MapNodesToOriginalNodes(SyntaxNode node)
        {
            // ReplaceNodes passes each original node together with its rebuilt version, so every
            // node of the copy, the root included, gets its own annotation; tokens and trivia get
            // none.
            return node.ReplaceNodes(node.DescendantNodesAndSelf(),
                (nodeOriginal, nodeNew) =>
                {
                    var syntaxAnnotation = new SyntaxAnnotation(AnnotationNodeInfoKind);
                    MapToOriginalNodes[syntaxAnnotation] = nodeOriginal;

                    return nodeNew.WithAdditionalAnnotations(syntaxAnnotation);
                });
        }

        private SyntaxNode ReplaceLeftPartWithAddedToList(SyntaxNode node, SyntaxNode leftPartWithToList)
        {
            var leftPart = GetLeftPart(node);
            var newNode = node.ReplaceNode(leftPart, leftPartWithToList);
            return newNode;
        }

        private ExpressionSyntax GenerateWithToList(SyntaxNode node)
        {
            var leftPart = GetLeftPart(node);
            // Both annotation kinds are moved off the left part and onto the two new invocations,
            // so Take(...) and the outer ToList() both map back to the left part's original node.
            var nodeInfoAnnotations = leftPart.GetAnnotations(AnnotationNodeInfoKind);
            var mappingAnnotations = leftPart.GetAnnotations("MappingToOriginalNodeAnnotationKind");
            var strippedLeftPart = leftPart.WithoutAnnotations(nodeInfoAnnotations)
                .WithoutAnnotations(mappingAnnotations);

            // For a source db.Orders this builds db.Orders.Take(100000).ToList().
            return SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                    SyntaxFactory.InvocationExpression(SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, strippedLeftPart, SyntaxFactory.IdentifierName("Take")))
                        .WithArgumentList(SyntaxFactory.ArgumentList(
                            SyntaxFactory.SingletonSeparatedList(SyntaxFactory.Argument(
                                SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(TAKE_ROWS_NUM))))))
                        .WithAdditionalAnnotations(nodeInfoAnnotations)
                        .WithAdditionalAnnotations(mappingAnnotations),
                    SyntaxFactory.IdentifierName("ToList")))
                .WithAdditionalAnnotations(nodeInfoAnnotations)
                .WithAdditionalAnnotations(mappingAnnotations);
        }

        private ExpressionSyntax GetLeftPart(SyntaxNode node)
        {
            // DescendantNodes leaves out node itself; Single throws unless exactly one descendant
            // carries the annotation.
            return node.DescendantNodes().Single(n => n.HasAnnotation(_leftPartAnnotation)) as ExpressionSyntax;
        }

        private SyntaxNode AnnotateLeftPart(SyntaxNode node, SyntaxNode leftPartInOriginalNode)
        {
            _leftPartAnnotation = new SyntaxAnnotation();

            SyntaxNode syntaxDescendant = FindInnerNodeBySameOriginalNode(node, leftPartInOriginalNode);
            SyntaxNode syntaxNode = syntaxDescendant.WithAdditionalAnnotations(_leftPartAnnotation);

            return node.ReplaceNode(syntaxDescendant, syntaxNode);
        }

        private SyntaxNode FindInnerNodeBySameOriginalNode(SyntaxNode parentNode, SyntaxNode innerOriginalNode)
        {
            // The inner Single relies on each node of the copy having exactly one NodeInfo
            // annotation; the outer Single needs exactly one reference match.
            return parentNode.DescendantNodesAndSelf().Single(n =>
            {
                var annotation = n.GetAnnotations(AnnotationNodeInfoKind).Single();
                if (MapToOriginalNodes[annotation] == innerOriginalNode)
                    return true;
                return false;
            });
        }

        /// <summary>
        /// Descends only through invocation targets, member-access receivers and parenthesized
        /// contents, and prefers the deepest IQueryable it finds. For db.Orders.Where(f).Select(g)
        /// it reaches db.Orders and then db; if only db.Orders is IQueryable, db.Orders is returned
        /// instead of the whole chain. Any other node kind ends the descent.
        /// </summary>
        private ExpressionSyntax GetLeftmostIQueryable(SyntaxNode node)
        {
            ExpressionSyntax self = null;
            ExpressionSyntax innerLeftmost = null;
            var invocation = node as InvocationExpressionSyntax;

            // && binds tighter than ||: an invocation qualifies through
            // IsIQueryableInvocationExpression, and any expression qualifies through its type.
            if (invocation != null && node.IsIQueryableInvocationExpression(_model) ||
                node is ExpressionSyntax && node.IsIQueryableType(_model))
            {
                self = node as ExpressionSyntax;
            }

            if (invocation != null)
            {
                innerLeftmost = GetLeftmostIQueryable(invocation.Expression);
            }
            else if (node is MemberAccessExpressionSyntax memberAccess)
            {
                innerLeftmost = GetLeftmostIQueryable(memberAccess.Expression);
            }
            else if (node is ParenthesizedExpressionSyntax parenthesizedExpression)
            {
                innerLeftmost = GetLeftmostIQueryable(parenthesizedExpression.Expression);
            }

            if (innerLeftmost != null)
                return innerLeftmost;

            return self;
        }

        private SyntaxNode FindOriginalNodeInMap(SyntaxNode newNode)
        {
            // Generated nodes such as the Take identifier or the 100000 literal carry no NodeInfo
            // annotation and give null.
            var annotation = newNode.GetAnnotations(AnnotationNodeInfoKind).SingleOrDefault();
            if (annotation == null)
                return null;

            // An annotation not recorded in this instance's map makes the indexer throw
            // KeyNotFoundException.
            SyntaxNode node = MapToOriginalNodes[annotation];

            return node;
        }
    }
}
