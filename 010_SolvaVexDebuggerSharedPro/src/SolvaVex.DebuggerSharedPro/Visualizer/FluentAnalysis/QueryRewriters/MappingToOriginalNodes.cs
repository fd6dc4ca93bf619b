/*
 * Builds a copy of a syntax tree in which every node carries a unique annotation pointing back to
 * the node it was copied from, so nodes can still be traced to their source after later rewrites.
 * MapNodesToOriginalNodes must run first: it fills AnnotationMapping, and every lookup and
 * NodeInfo remapping method reads that dictionary. Lookups read a node's annotation and map it to
 * the original, or search a rewritten tree for the node whose annotation maps to a given original.
 * Lambda expressions also receive a numbered lambda annotation from a per-instance counter.
 */
using System;
using SolvaVex.StatementVisualization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters
{    
    public class MappingToOriginalNodes : ILambdaAnnotationGenerator
    {                
        public const string MappingToOriginalNodeAnnotationKind = "MappingToOriginalNodeAnnotationKind";
        public const string LambdaAnnontationKind = "LambdaAnnontation";
        public SyntaxNode InitialParentAfterMapping { get; private set; }
        /// <summary>
        /// Keyed by annotation, whose equality is by its generated id, so each entry names exactly
        /// one node of the tree last passed to MapNodesToOriginalNodes.
        /// </summary>
        public Dictionary<SyntaxAnnotation, SyntaxNode> AnnotationMapping { get; private set; } = new Dictionary<SyntaxAnnotation, SyntaxNode>();
        /// <summary>
        /// Shared by every lambda annotation this instance makes, so their data strings never
        /// repeat within one instance.
        /// </summary>
        private long _lambdaAnnotationCounter = 0;
        public SyntaxNode MapNodesToOriginalNodes(SyntaxNode node)
        {
            // Emptied on each call, so nodes annotated by an earlier call no longer resolve and
            // must not be passed to the lookup methods.
            AnnotationMapping.Clear();
            // Every node, the root included, is replaced; the callback receives the untouched
            // original and the copy with its descendants already replaced, so annotations
            // accumulate bottom-up into one new tree.
            var newInitialParent = node.ReplaceNodes(node.DescendantNodesAndSelf(), (nodeOriginal, nodeNew) =>
            {                
                var annotation = new SyntaxAnnotation(MappingToOriginalNodeAnnotationKind);
                AnnotationMapping[annotation] = nodeOriginal;

                SyntaxNode newAnnotatedNode = nodeNew.WithAdditionalAnnotations(annotation);
                // Lambdas carry two annotations, the mapping one and a numbered lambda one; only
                // the mapping kind is read back here.
                if (newAnnotatedNode is LambdaExpressionSyntax)
                    newAnnotatedNode = newAnnotatedNode.WithAdditionalAnnotations(GenerateLambdaAnnotation());

                return newAnnotatedNode;
            });

            InitialParentAfterMapping = newInitialParent;
            return newInitialParent;
        }

        /// <summary>
        /// A non-null newNodeInfoMapping is remapped entry by entry, and parentNode and
        /// isLambdaMapping are then ignored; otherwise a fresh mapping is built by walking
        /// parentNode. Either result is merged after the old mapping.
        /// </summary>
        public Dictionary<SyntaxNode, NodeInfo> UpdateOrCreateNodeInfoMappingToOriginalNodes(SyntaxNode parentNode, Dictionary<SyntaxNode, NodeInfo> oldNodeInfoMapping, Dictionary<SyntaxNode, NodeInfo> newNodeInfoMapping, bool isLambdaMapping = false)
        {
            Dictionary<SyntaxNode, NodeInfo> newNodeMapping;
            if (newNodeInfoMapping != null)
            {
                newNodeMapping = UpdateMappingToOriginalNodes(newNodeInfoMapping);
            }
            else
            {
                newNodeMapping = CreateMappingToOriginalNodes(parentNode, isLambdaMapping);
            }

            return MergeDictionaries(oldNodeInfoMapping, newNodeMapping);
        }

        /// <summary>
        /// Copies old entries first, then new ones; Dictionary.Add throws if a node appears in
        /// both, so the two inputs must not share keys. A null old mapping just yields a copy of
        /// the new one.
        /// </summary>
        private Dictionary<SyntaxNode, NodeInfo> MergeDictionaries(Dictionary<SyntaxNode, NodeInfo> oldNodeInfoMapping, Dictionary<SyntaxNode, NodeInfo> newMapping)
        {
            Dictionary<SyntaxNode, NodeInfo> merge = new Dictionary<SyntaxNode, NodeInfo>();
            if( oldNodeInfoMapping != null)
            {
                foreach (var pair in oldNodeInfoMapping)
                {
                    merge.Add(pair.Key, pair.Value);
                }
            }

            foreach (var pair in newMapping)
            {
                merge.Add(pair.Key, pair.Value);
            }

            return merge;
        }

        private Dictionary<SyntaxNode, NodeInfo> CreateMappingToOriginalNodes(SyntaxNode parentNode, bool isLambdaMapping)
        {
            Dictionary<SyntaxNode, NodeInfo> nodeInfoMapping = new Dictionary<SyntaxNode, NodeInfo>();
            foreach (var node in parentNode.DescendantNodesAndSelf())
            {
                bool isLambdaExpression = node is LambdaExpressionSyntax;
                // With isLambdaMapping false every node is considered; with true only lambda
                // nodes. In both cases nodes without a mapping annotation are skipped.
                if (isLambdaMapping == false || isLambdaExpression)
                {
                    var nodeOriginal = FindOriginalNodeInMap(node);
                    if (nodeOriginal != null)
                    {
                        nodeInfoMapping.Add(node, new NodeInfo(nodeOriginal));
                    }
                }
            }

            return nodeInfoMapping;
        }

        private Dictionary<SyntaxNode, NodeInfo> UpdateMappingToOriginalNodes(Dictionary<SyntaxNode, NodeInfo> nodeInfoMapping)
        {
            Dictionary<SyntaxNode, NodeInfo> newNodeInfoMapping = new Dictionary<SyntaxNode, NodeInfo>();
            for (int i = 0; i < nodeInfoMapping.Count; i++)
            {
                var originalPair = nodeInfoMapping.ElementAt(i);

                SyntaxNode node = originalPair.Key;
                // The annotation on the node stored inside the NodeInfo is tried first, and the
                // key node's own annotation only if that gives nothing.
                var originalNode = (this.FindOriginalNodeInMap(originalPair.Value?.Node) ?? this.FindOriginalNodeInMap(node));

                // The copy keeps Keyword, MemberToEvaluate and ShowIt, while Node and Span are
                // switched to the original node and its span.
                NodeInfo originalNodeInfo = new NodeInfo(originalPair.Value);
                originalNodeInfo.ResetNode(originalNode);
                originalNodeInfo.ResetSpan(originalNode.Span);

                newNodeInfoMapping.Add(node, originalNodeInfo);
            }

            return newNodeInfoMapping;
        }

        /// <summary>
        /// Returns null for a null node or one with no mapping annotation. A node carrying two
        /// mapping annotations makes SingleOrDefault throw.
        /// </summary>
        private SyntaxNode FindOriginalNodeInMap( SyntaxNode newNode)
        {
            if (newNode == null)
                return null;
            var annotation = newNode.GetAnnotations(MappingToOriginalNodeAnnotationKind).SingleOrDefault();
            if (annotation == default(SyntaxAnnotation))
            {
                return null;
            }

            // The indexer throws KeyNotFoundException for an annotation from a tree mapped before
            // the last Clear.
            return AnnotationMapping[annotation];
        }

        /// <summary>
        /// Scans parentNode and itself in document order and returns the first node whose
        /// annotation maps to innerOriginalNode by reference, or null. Because annotations are kept
        /// through later rewrites, this finds the rewritten counterpart of an original node.
        /// </summary>
        public SyntaxNode FindInnerNodeBySameOriginalNode(SyntaxNode innerOriginalNode, SyntaxNode parentNode)
        {
            return parentNode.DescendantNodesAndSelf().FirstOrDefault(n =>
            {
                var annotation = n.GetAnnotations(MappingToOriginalNodeAnnotationKind).SingleOrDefault();
                if (annotation == default(SyntaxAnnotation))
                {
                    return false;
                }

                if (AnnotationMapping[annotation] == innerOriginalNode)
                {
                    return true;
                }

                return false;                
            });
        }

        /// <summary>
        /// Returns null when node has no mapping annotation; otherwise the parent must hold exactly
        /// one node with that same annotation.
        /// </summary>
        public SyntaxNode FindSameAnnotationNodeInNewParent( SyntaxNode node, SyntaxNode parentNode)
        {
            var myAnnotation = node.GetAnnotations(MappingToOriginalNodeAnnotationKind).FirstOrDefault();
            if (myAnnotation == default(SyntaxAnnotation))
            {
                return null;
            }

            // Single throws if no node in parentNode carries the annotation, or if more than one
            // does.
            return parentNode.DescendantNodesAndSelf().Single(n =>
            {
                var annotation = n.GetAnnotations(MappingToOriginalNodeAnnotationKind).SingleOrDefault();
                if (myAnnotation == annotation)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Expressions with no counterpart under parentNode are dropped, so the result can be
        /// shorter than the input; each kept value travels with its new node.
        /// </summary>
        internal IList<ExpressionWithValue> FindNewExpressionsByOriginals(IList<ExpressionWithValue> expressionValues, SyntaxNode parentNode)
        {
            List<ExpressionWithValue> newExpressionValues = new List<ExpressionWithValue>();
            foreach (var expressionWithValue in expressionValues)
            {
                SyntaxNode originalNode = expressionWithValue.Expression;

                SyntaxNode nodeAfterRedditing = this.FindInnerNodeBySameOriginalNode(originalNode, parentNode);
                if (nodeAfterRedditing != null)
                {
                    newExpressionValues.Add(new ExpressionWithValue(nodeAfterRedditing, expressionWithValue.Value));
                }                
            }

            return newExpressionValues;
        }

        /// <summary>
        /// Unlike the expression variant, unmatched originals add null, so output positions stay
        /// aligned with the input list.
        /// </summary>
        internal IList<SyntaxNode> FindNewNodesByOriginals(IList<SyntaxNode> originalNodes, SyntaxNode newParentNode)
        {
            List<SyntaxNode> newNodes = new List<SyntaxNode>();
            foreach (var originalnode in originalNodes)
            {
                var nodeAfterRedditing = FindInnerNodeBySameOriginalNode(originalnode, newParentNode);
                newNodes.Add(nodeAfterRedditing);
            }

            return newNodes;
        }

        /// <summary>
        /// The counter is incremented before use, so the first lambda annotation's data is "1", the
        /// next "2", and so on.
        /// </summary>
        public SyntaxAnnotation GenerateLambdaAnnotation()
        {
            ++_lambdaAnnotationCounter;
            return new SyntaxAnnotation(LambdaAnnontationKind, _lambdaAnnotationCounter.ToString());
        }
    }
    
}
