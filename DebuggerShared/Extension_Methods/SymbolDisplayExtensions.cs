using Microsoft.CodeAnalysis;

namespace DebuggerShared.Extension_Methods
{
    public static class SymbolDisplayExtensions
    {
        private static readonly SymbolDisplayFormat VSClassLibraryFormat = new SymbolDisplayFormat(
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters);

        /// <summary>The type's name as Visual Studio's class library (and so a function breakpoint) names it: namespaces,
        /// containing types and type parameters, no <c>global::</c> and no keywords for special types.</summary>
        public static string ToDisplayStringInVSClassLibraryFormat(this ITypeSymbol type) => type.ToDisplayString(VSClassLibraryFormat);
    }
}
