using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    /// <summary>
    /// Edits of a syntax tree that keep hold of the node put in (the rewritten node, as it stands in the new tree) and of
    /// the compilation (the new tree in place of the old), so that the next rewriter binds against the edited code.
    /// </summary>
    public static class SyntaxTreeEditExtensions
    {
        /// <summary>The tree with <paramref name="newNode"/> in place of <paramref name="oldNode"/>; <paramref name="newNode"/> becomes the node in the new tree.</summary>
        public static SyntaxTree ReplaceNode(this SyntaxTree tree, SyntaxNode oldNode, ref SyntaxNode newNode)
        {
            var annotation = new SyntaxAnnotation();
            SyntaxNode root = tree.GetRoot().ReplaceNode(oldNode, newNode.WithAdditionalAnnotations(annotation));
            return Track(tree, root, annotation, ref newNode);
        }

        /// <summary>The tree with <paramref name="member"/> as the first member of the type that holds <paramref name="nodeInClass"/>; <paramref name="member"/> becomes the member in the new tree.</summary>
        public static SyntaxTree InsertAtBeginningOfClass(this SyntaxNode nodeInClass, ref SyntaxNode member)
        {
            var annotation = new SyntaxAnnotation();
            TypeDeclarationSyntax type = nodeInClass.GetFirstAncestorOrSelf<TypeDeclarationSyntax>();
            var annotated = (MemberDeclarationSyntax)member.WithAdditionalAnnotations(annotation);
            SyntaxNode root = nodeInClass.SyntaxTree.GetRoot().ReplaceNode(type, type.WithMembers(type.Members.Insert(0, annotated)));
            return Track(nodeInClass.SyntaxTree, root, annotation, ref member);
        }

        /// <summary>Puts <paramref name="newTree"/> in place of <paramref name="oldTree"/> in <paramref name="compilation"/>.</summary>
        public static SyntaxTree UpdateCompilation(this SyntaxTree newTree, SyntaxTree oldTree, ref Compilation compilation)
        {
            compilation = compilation.ReplaceSyntaxTree(oldTree, newTree);
            return newTree;
        }

        public static T GetFirstAncestorOrSelf<T>(this SyntaxNode node) where T : SyntaxNode
        {
            return node.AncestorsAndSelf().OfType<T>().FirstOrDefault();
        }

        private static SyntaxTree Track(SyntaxTree tree, SyntaxNode root, SyntaxAnnotation annotation, ref SyntaxNode node)
        {
            SyntaxTree newTree = tree.WithRootAndOptions(root, tree.Options);
            node = newTree.GetRoot().GetAnnotatedNodes(annotation).Single();
            return newTree;
        }
    }
}
