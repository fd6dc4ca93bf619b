using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Linq;
using DebuggerShared.Roslyn;
using System.Collections.Generic;
using Mono.Cecil;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.Rewriters;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    /// <summary>
    /// Class for helping with JittedCodeEvaluatorSearchService
    /// </summary>
    class JittedCodeEvaluatorHelper
    {
        /// <summary>
        /// Extract generic types from the generated dll
        /// </summary>
        internal static (List<string>, List<string>) ExtractGenericTypesFromGeneratedAssembly(AssemblyDefinition assembly)
        {
            // Single throws if the type or method is missing or appears more than once.
            TypeDefinition type = assembly.MainModule.Types.Single(t => t.Name == "<>x");
            MethodDefinition method = type.Methods.Single(m => m.Name == "<>m0");
            // Each generic parameter becomes source text, e.g. T and U give "typeof(T)" and
            // "typeof(U)".
            List<string> invocation_generic_type_params = new List<string>(type.GenericParameters?.Select(param => $"typeof({param.Name})"));
            List<string> generic_method_params = new List<string>(method.GenericParameters?.Select(param => $"typeof({param.Name})"));
            return (invocation_generic_type_params, generic_method_params);
        }

        /// <summary>
        /// Normalize generic method to a non generic method with concrete types
        /// </summary>
        internal static SyntaxNode NormalizeGenericParameters(DkOrOzHolder ddd)
        {
            // The cast throws if the rewriter returns anything other than a method declaration.
            SyntaxNode nonGenericMethod = (MethodDeclarationSyntax)new GenericTypeToConcreteTypeRewriter(ddd.Compilation.GetSemanticModel(ddd.Tree)).Visit(ddd.Node);
            // The holder's Tree and Compilation are replaced in place, so later steps work on the
            // rewritten method.
            ddd.Tree = ddd.Tree.ReplaceNode(ddd.Node, ref nonGenericMethod).UpdateCompilation(ddd.Tree, ref ddd.Compilation);
            return nonGenericMethod;
        }

        /// <summary>
        /// Replace valuetuple names with generic Item names, since valuetuple isnt supported in our Probe 
        /// </summary>
        internal static SyntaxNode NoramlizeValueTupleNames(DkOrOzHolder ddd, SyntaxNode nonGenericMethod)
        {
            SyntaxNode newMethod = new ChangeValueTupleMemberNameRewriter(ddd.SemanticModel).Visit(nonGenericMethod);
            ddd.Tree = ddd.Tree.ReplaceNode(nonGenericMethod, ref newMethod)
                        .UpdateCompilation(ddd.Tree, ref ddd.Compilation);
            return newMethod;
        }

        /// <summary>
        /// Change the method body parameters to have the suffix "_SolvaVex" at the end of the parameter name
        /// i.e: 'InitInternal' is changed to 'InitInternal_SolvaVex'
        /// </summary>
        internal static string GetInvocationWithTrailingUnderscoreParameters(Compilation compilation, SyntaxNode methodToInject)
        {
            AddTrailUnderscoreToMethodBodyParametersRewriter rewriter = new AddTrailUnderscoreToMethodBodyParametersRewriter(
                compilation.GetSemanticModel(methodToInject.SyntaxTree));
            // Only the first invocation in the rewritten method is returned. First throws if there
            // is none.
            return rewriter.Visit(methodToInject)
                .DescendantNodes()
                .OfType<InvocationExpressionSyntax>()
                .First()
                .ToString();
        }

        /// <summary>
        /// Check if the built transformed method has this. references
        /// </summary>
        internal static bool HasThis(SyntaxNode method)
        {
            MethodDeclarationSyntax methodDeclaration = (MethodDeclarationSyntax)method;
            // This is a plain text search, so any statement containing "this_SolvaVex" counts. A
            // method with neither a block body nor an expression body returns false.
            return methodDeclaration.Body != null ? methodDeclaration.Body.Statements.Any(s => s.ToString().Contains("this_SolvaVex")) :
                methodDeclaration.ExpressionBody != null && methodDeclaration.ExpressionBody.Expression.ToString().Contains("this_SolvaVex");
        }
        /// <summary>
        /// Handle Conditional Access Expressions (example: Process.Start(procInfo)?.PrivateMemorySize64 )
        /// this method steals the Conditional Access part, which would cause a compilation error since the Probe
        /// cant treat a ConditionalAccessExpressionSyntax, and adds it to the original invocation:
        /// i.e: (((0 == cachedProc->Value->Length) ? null : cachedProc->Value[0]))?? null)?.CPUMetrics
        /// would be changed to (((0 == cachedProc->Value->Length) ? null : cachedProc->Value[0]))?? null).CPUMetrics
        /// </summary>
        internal static (SyntaxNode, bool) HandleConditionalAccessExpression(SyntaxNode transformedNode, InvocationExpressionSyntax originalInvocation)
        {
            // Applies only when the invocation is the direct target of ?. ; otherwise the node is
            // returned unchanged with false.
            if (!(originalInvocation.Parent is ConditionalAccessExpressionSyntax conditionalExpression))
                return (transformedNode, false);
            // Throws if the transformed node has no WrapSource call. Only that call's first
            // argument is replaced.
            ArgumentSyntax arg = transformedNode
                .DescendantNodes()
                .OfType<InvocationExpressionSyntax>()
                .First(n => n.Expression.ToString() == "P_F_A.EnumerableWrapperExtensions.WrapSource")
                .ArgumentList.Arguments.First();
            //Can be a Identifier or a Member access expression (i.e: Process.GetProcesses())
            string memberAccessExpr = new SwitchOnType<SyntaxNode, string>(originalInvocation.Expression)
                .Case<MemberAccessExpressionSyntax>(memberAccess => memberAccess.Expression.ToString())
                .Case<IdentifierNameSyntax>(identifier => identifier.ToString())
                .Default(node => node.ToString());

            // The new argument is built by joining the two pieces of source text and re-parsing
            // them. The true flag tells the caller a replacement was made.
            ExpressionSyntax newArgumentExpression = SyntaxFactory.ParseExpression(conditionalExpression.Expression + memberAccessExpr);
            return (transformedNode.ReplaceNode(arg, SyntaxFactory.Argument(newArgumentExpression)), true);
        }

        /// <summary>
        /// Add the newTransformedNode to the original method body
        /// </summary>
        internal static (BlockSyntax, BlockSyntax) AddTransformedNodeToOriginalBlock(SyntaxNode newTransformedNode, SyntaxNode originalNode)
        {
            BlockSyntax orgBlock = originalNode.GetFirstAncestorOrSelf<BlockSyntax>();
            StatementSyntax originalStatement = originalNode.GetFirstAncestorOrSelf<StatementSyntax>();

            // IndexOf gives -1 when the statement is not a direct child of this block. Clamping to
            // 0 puts the new statement first in that case.
            int index = orgBlock.Statements.IndexOf(originalStatement);
            if (index <= 0)
                index = 0;
            List<StatementSyntax> statements = new List<StatementSyntax>();
            // The new statement goes just before the original one. An empty block yields no
            // insertion at all, because the loop never runs.
            for (int i = 0; i < orgBlock.Statements.Count; i++)
            {
                if (index == i)
                    statements.Add(SyntaxFactory.ExpressionStatement((ExpressionSyntax)newTransformedNode));
                statements.Add(orgBlock.Statements[i]);
            }
            BlockSyntax newBody = orgBlock.Update(orgBlock.OpenBraceToken, default(SyntaxList<StatementSyntax>).AddRange(statements), orgBlock.CloseBraceToken);
            // The old block is returned alongside the new one so the caller can locate and replace
            // it.
            return (orgBlock, newBody);
        }
    }
}
