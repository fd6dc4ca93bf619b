using System.Collections.Generic;
using System.Linq;

// The project's own copies of the Roslyn workspace helpers that 010's callers reach through
// Microsoft.CodeAnalysis.Shared.Extensions (Roslyn keeps its own internal).
namespace Microsoft.CodeAnalysis.Shared.Extensions
{
    public static class ISymbolExtensions
    {
        public static bool IsKind(this ISymbol symbol, SymbolKind kind)
        {
            return symbol != null && symbol.Kind == kind;
        }

        public static INamedTypeSymbol GetContainingTypeOrThis(this ISymbol symbol)
        {
            return symbol as INamedTypeSymbol ?? symbol?.ContainingType;
        }

        public static int GetArity(this ISymbol symbol)
        {
            switch (symbol?.Kind)
            {
                case SymbolKind.NamedType:
                    return ((INamedTypeSymbol)symbol).Arity;
                case SymbolKind.Method:
                    return ((IMethodSymbol)symbol).Arity;
                default:
                    return 0;
            }
        }

        public static bool IsConstructor(this ISymbol symbol)
        {
            return (symbol as IMethodSymbol)?.MethodKind == MethodKind.Constructor;
        }

        public static bool IsExtensionMethod(this ISymbol symbol)
        {
            return symbol is IMethodSymbol method && method.IsExtensionMethod;
        }

        public static bool IsPropertyAccessor(this ISymbol symbol)
        {
            var kind = (symbol as IMethodSymbol)?.MethodKind;
            return kind == MethodKind.PropertyGet || kind == MethodKind.PropertySet;
        }

        public static bool IsEventAccessor(this ISymbol symbol)
        {
            var kind = (symbol as IMethodSymbol)?.MethodKind;
            return kind == MethodKind.EventAdd || kind == MethodKind.EventRemove || kind == MethodKind.EventRaise;
        }

        /// <summary>The type parameters in scope in a symbol: its own (a generic method's or type's) and those of its containing symbols.</summary>
        public static IEnumerable<ITypeParameterSymbol> GetAvailableTypeParameters(this ISymbol symbol)
        {
            for (var current = symbol; current != null; current = current.ContainingSymbol)
            {
                var typeParameters = (current as IMethodSymbol)?.TypeParameters ?? (current as INamedTypeSymbol)?.TypeParameters;
                if (typeParameters != null)
                {
                    foreach (var typeParameter in typeParameters.Value)
                    {
                        yield return typeParameter;
                    }
                }
            }
        }

        public static bool IsExplicitImplementation(this ISymbol symbol)
        {
            switch (symbol)
            {
                case IMethodSymbol method:
                    return method.MethodKind == MethodKind.ExplicitInterfaceImplementation;
                case IPropertySymbol property:
                    return property.ExplicitInterfaceImplementations.Any();
                case IEventSymbol @event:
                    return @event.ExplicitInterfaceImplementations.Any();
                default:
                    return false;
            }
        }

        public static Utilities.SymbolVisibility GetResultantVisibility(this ISymbol symbol)
        {
            switch (symbol.Kind)
            {
                case SymbolKind.Alias:
                case SymbolKind.TypeParameter:
                    return Utilities.SymbolVisibility.Private;
                case SymbolKind.Parameter:
                    return GetResultantVisibility(symbol.ContainingSymbol);
            }

            var visibility = Utilities.SymbolVisibility.Public;
            for (; symbol != null && symbol.Kind != SymbolKind.Namespace; symbol = symbol.ContainingSymbol)
            {
                switch (symbol.DeclaredAccessibility)
                {
                    case Accessibility.NotApplicable:
                    case Accessibility.Private:
                        return Utilities.SymbolVisibility.Private;
                    case Accessibility.Internal:
                    case Accessibility.ProtectedAndInternal:
                        visibility = Utilities.SymbolVisibility.Internal;
                        break;
                    case Accessibility.Protected:
                    case Accessibility.ProtectedOrInternal:
                        if (visibility == Utilities.SymbolVisibility.Public)
                            visibility = Utilities.SymbolVisibility.Protected;
                        break;
                }
            }
            return visibility;
        }
    }
}
