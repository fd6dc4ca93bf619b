using Microsoft.CodeAnalysis;

namespace SolvaVex.Infrastructure.DataValues
{
    /// <summary>
    /// Renders a value as it is shown over the code
    /// </summary>
    public static class ValueRenderer
    {
        /// <summary>
        /// Renders a value of the given type for display: an enum shows its member names without their type ("A | B"),
        /// any other value as the debugger renders it.
        /// </summary>
        public static string RenderValueForDisplay(IDataValue value, ITypeSymbol type)
        {
            var text = value.ToString();
            return type?.TypeKind == TypeKind.Enum ? IDataValueSimpleExtensions.TrimEnumNames(text) : text;
        }
    }
}
