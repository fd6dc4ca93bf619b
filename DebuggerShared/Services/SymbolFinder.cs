using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Services
{
    /// <summary>Finds the Roslyn symbol a debugger value stands for: the property or field of its containing object's type.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SymbolFinder
    {
        /// <summary>The solution's compilations, where types are looked up by name (set by MEF).</summary>
        [Import(AllowDefault = true)]
        public IRoslynServices RoslynServices { get; set; }

        /// <summary>The type of that metadata name in the solution; null where none is found.</summary>
        public INamedTypeSymbol FindTypeSymbol(string typeName)
        {
            return RoslynServices?.GetTypeSymbolByMetadataName(typeName);
        }

        /// <summary>The member of that name in the type or its base types; null where none is found.</summary>
        public ISymbol FindMemberSymbol(string fullClassName, string memberName)
        {
            for (ITypeSymbol type = FindTypeSymbol(fullClassName); type != null; type = type.BaseType)
            {
                ISymbol member = type.GetMembers(memberName).FirstOrDefault();
                if (member != null)
                {
                    return member;
                }
            }
            return null;
        }

        /// <summary>The member named as the value is, in the type of the object holding it (its parent, else the object its expression reads the member of); null where none is found.</summary>
        public ISymbol FindSymbolByDataValue(DebugValue debugValue)
        {
            if (debugValue == null)
            {
                return null;
            }
            string memberName = debugValue.DisplayName;
            DebugValue container = debugValue.Parent;
            if (container == null)
            {
                var memberAccess = SyntaxFactory.ParseExpression(debugValue.InternalName ?? string.Empty) as MemberAccessExpressionSyntax;
                memberName = memberAccess?.Name.Identifier.ValueText ?? memberName;
                container = new VsSDKExpressionEvaluator().EvaluateExpression(memberAccess?.Expression.ToString() ?? "this");
            }
            for (ITypeSymbol type = container?.GetConcreteType() ?? container?.GetDeclaredType(); type != null; type = type.BaseType)
            {
                ISymbol member = type.GetMembers(memberName).FirstOrDefault(m => m is IPropertySymbol || m is IFieldSymbol);
                if (member != null)
                {
                    return member;
                }
            }
            return null;
        }
    }
}
