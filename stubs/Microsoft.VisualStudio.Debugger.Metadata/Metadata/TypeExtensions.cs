// Stands in for Microsoft.VisualStudio.Debugger.Metadata.TypeExtensions (the debugger's metadata reader, LMR).
namespace Microsoft.VisualStudio.Debugger.Metadata
{
    public static class TypeExtensions
    {
        /// <summary>The reflection TypeInfo of a host (System) type.</summary>
        public static System.Reflection.TypeInfo GetTypeInfo(this System.Type type)
        {
            return System.Reflection.IntrospectionExtensions.GetTypeInfo(type);
        }
    }
}
