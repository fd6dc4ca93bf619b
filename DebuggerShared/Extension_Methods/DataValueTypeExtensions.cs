using DebuggerShared.Package.VisualizerShared;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Extension_Methods
{
    public static class DataValueTypeExtensions
    {
        /// <summary>The type the value is declared as, in the code where the debugger broke; null where it is not known there.</summary>
        public static ITypeSymbol GetDeclaredType(this IDataValue value) => FindType(value?.DeclaredTypeReference);

        /// <summary>The type of the value itself, in the code where the debugger broke; null where it is not known there.</summary>
        public static ITypeSymbol GetConcreteType(this IDataValue value) => FindType(value?.ConcreteTypeReference);

        private static ITypeSymbol FindType(string typeName)
        {
            ITypeSymbol type = string.IsNullOrEmpty(typeName) ? null : TypeFinder.GetTypeInfo(typeName).Symbol;
            return type == null || type.TypeKind == TypeKind.Error ? null : type;
        }
    }
}
