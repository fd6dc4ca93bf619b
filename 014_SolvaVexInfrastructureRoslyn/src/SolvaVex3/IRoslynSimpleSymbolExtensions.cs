/*
 * Small symbol queries: whether a symbol is the Length property of System.Array, whether it is an
 * error type, and which type a symbol stands for or holds.
 */
using System;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static class IRoslynSimpleSymbolExtensions
    {
        public static bool IsArrayLength(this ISymbol symbol)
        {
            var propertySymbol = symbol as IPropertySymbol;
            // Array length reads resolve to a property declared on System.Array, so string.Length
            // and other Length properties do not match.
            return propertySymbol != null && propertySymbol.Name == "Length" &&
                   propertySymbol.ContainingType.SpecialType == SpecialType.System_Array;
        }

        public static bool IsErrorType(this ISymbol symbol)
        {
            return symbol is ITypeSymbol && ((ITypeSymbol)symbol).TypeKind == TypeKind.Error;
        }

        public static ITypeSymbol GetTypeSymbol(this ISymbol symbol)
        {
            // The INamedTypeSymbol case comes before the general type case, and it maps a named
            // type to its OriginalDefinition, e.g. List<int> to List<T>; locals, fields and
            // parameters give their declared type, and kinds not listed, such as properties or
            // methods, reach the null default.
            return
                new SwitchOnType<ISymbol, ITypeSymbol>(symbol).Case<INamedTypeSymbol>(s => s.OriginalDefinition)
                    .Case<ITypeSymbol>(s => s)
                    .Case<ILocalSymbol>(s => s.Type)
                    .Case<IFieldSymbol>(s => s.Type)
                    .Case<IParameterSymbol>(s => s.Type)
                    .Default(_ => (ITypeSymbol)null);
        }
    }
}
