using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Image = System.Windows.Controls.Image;

namespace DebuggerShared.Visualizer.Glyph
{
    /// <summary>Symbol icons from Visual Studio's glyph service (the icons of its own completion lists).</summary>
    [Export(typeof(IGlyphProvider))]
    public class GlyphProvider : IGlyphProvider
    {
        private readonly IGlyphService _glyphService;

        [ImportingConstructor]
        public GlyphProvider(IGlyphService glyphService)
        {
            _glyphService = glyphService;
        }

        public Image GetGlyph(ISymbol symbol)
        {
            return new Image { Source = _glyphService.GetGlyph(GetGroup(symbol), GetItem(symbol.DeclaredAccessibility)) };
        }

        public Image DefaultGlyph => new Image { Source = _glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupVariable, StandardGlyphItem.GlyphItemPublic) };

        public Image GetCustomExpressionImage()
        {
            return new Image { Source = _glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupMacro, StandardGlyphItem.GlyphItemPublic) };
        }

        private static StandardGlyphGroup GetGroup(ISymbol symbol)
        {
            switch (symbol)
            {
                case ILocalSymbol _:
                case IParameterSymbol _:
                    return StandardGlyphGroup.GlyphGroupVariable;
                case IFieldSymbol field:
                    return field.ContainingType?.TypeKind == TypeKind.Enum ? StandardGlyphGroup.GlyphGroupEnumMember
                        : field.IsConst ? StandardGlyphGroup.GlyphGroupConstant : StandardGlyphGroup.GlyphGroupField;
                case IPropertySymbol _:
                    return StandardGlyphGroup.GlyphGroupProperty;
                case IMethodSymbol method:
                    return method.IsExtensionMethod || method.ReducedFrom != null ? StandardGlyphGroup.GlyphExtensionMethod : StandardGlyphGroup.GlyphGroupMethod;
                case IEventSymbol _:
                    return StandardGlyphGroup.GlyphGroupEvent;
                case INamespaceSymbol _:
                    return StandardGlyphGroup.GlyphGroupNamespace;
                case INamedTypeSymbol type:
                    switch (type.TypeKind)
                    {
                        case TypeKind.Interface: return StandardGlyphGroup.GlyphGroupInterface;
                        case TypeKind.Struct: return StandardGlyphGroup.GlyphGroupStruct;
                        case TypeKind.Enum: return StandardGlyphGroup.GlyphGroupEnum;
                        case TypeKind.Delegate: return StandardGlyphGroup.GlyphGroupDelegate;
                        default: return StandardGlyphGroup.GlyphGroupClass;
                    }
                default:
                    return StandardGlyphGroup.GlyphGroupUnknown;
            }
        }

        private static StandardGlyphItem GetItem(Accessibility accessibility)
        {
            switch (accessibility)
            {
                case Accessibility.Private: return StandardGlyphItem.GlyphItemPrivate;
                case Accessibility.Protected: return StandardGlyphItem.GlyphItemProtected;
                case Accessibility.Internal: return StandardGlyphItem.GlyphItemInternal;
                case Accessibility.ProtectedOrInternal:
                case Accessibility.ProtectedAndInternal: return StandardGlyphItem.GlyphItemFriend;
                default: return StandardGlyphItem.GlyphItemPublic;
            }
        }
    }
}
