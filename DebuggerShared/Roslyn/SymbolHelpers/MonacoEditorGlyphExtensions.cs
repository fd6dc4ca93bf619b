using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn.SymbolHelpers
{
    /// <summary>The completion item kind (Monaco editor's <c>CompletionItemKind</c>) the cloud debugger's web editor shows a
    /// symbol with.</summary>
    public static class MonacoEditorGlyphExtensions
    {
        private const int Method = 0, Constructor = 2, Field = 3, Variable = 4, Class = 5, Struct = 6, Interface = 7,
            Module = 8, Property = 9, Event = 10, Constant = 14, Enum = 15, EnumMember = 16, Text = 18, TypeParameter = 24;

        public static int GetMonacoEditorGlyph(this ISymbol symbol)
        {
            switch (symbol)
            {
                case IMethodSymbol method:
                    return method.MethodKind == MethodKind.Constructor ? Constructor : Method;
                case IFieldSymbol field:
                    return field.ContainingType?.TypeKind == TypeKind.Enum ? EnumMember : field.IsConst ? Constant : Field;
                case IPropertySymbol _:
                    return Property;
                case IEventSymbol _:
                    return Event;
                case ILocalSymbol _:
                case IParameterSymbol _:
                case IRangeVariableSymbol _:
                    return Variable;
                case INamespaceSymbol _:
                    return Module;
                case ITypeParameterSymbol _:
                    return TypeParameter;
                case INamedTypeSymbol type:
                    switch (type.TypeKind)
                    {
                        case TypeKind.Interface: return Interface;
                        case TypeKind.Struct: return Struct;
                        case TypeKind.Enum: return Enum;
                        default: return Class;
                    }
                default:
                    return Text;
            }
        }
    }
}
