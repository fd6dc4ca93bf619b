namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class TypeNameExtensions
    {
        /// <summary>Whether a type name, as the debugger or the serialized graph shows it, names a compiler-generated anonymous type.</summary>
        public static bool IsAnonymousType(this string typeName)
        {
            return typeName != null && typeName.Contains("AnonymousType");
        }
    }
}
