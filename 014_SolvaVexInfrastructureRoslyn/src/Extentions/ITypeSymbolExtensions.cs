using System.Collections.Immutable;

// The project's own copies of the Roslyn workspace helpers that 010's callers reach through
// Microsoft.CodeAnalysis.Shared.Extensions (Roslyn keeps its own internal).
namespace Microsoft.CodeAnalysis.Shared.Extensions
{
    public static class ITypeSymbolExtensions
    {
        public static bool IsArrayType(this ITypeSymbol symbol)
        {
            return symbol?.TypeKind == TypeKind.Array;
        }

        /// <summary>The type arguments of a generic type and of the types that contain it, outermost first.</summary>
        public static ImmutableArray<ITypeSymbol> GetTypeArguments(this ITypeSymbol symbol)
        {
            var builder = ImmutableArray.CreateBuilder<ITypeSymbol>();
            AddTypeArguments(symbol as INamedTypeSymbol, builder);
            return builder.ToImmutable();
        }

        private static void AddTypeArguments(INamedTypeSymbol type, ImmutableArray<ITypeSymbol>.Builder builder)
        {
            if (type == null)
            {
                return;
            }
            AddTypeArguments(type.ContainingType, builder);
            builder.AddRange(type.TypeArguments);
        }
    }
}
