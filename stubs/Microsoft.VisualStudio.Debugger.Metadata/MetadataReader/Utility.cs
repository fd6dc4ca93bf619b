// Part of the stand-in for the debugger's metadata reader (LMR, Microsoft.MetadataReader): type relations the
// interpreter's virtual dispatch asks for.
using System.Linq;
using System.Reflection;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.MetadataReader
{
    public static class Utility
    {
        /// <summary>
        /// Whether a value of the generic instantiation <paramref name="source"/> can be used as <paramref name="target"/>,
        /// both instantiations of one definition, by the variance of its type parameters (out: covariant, in: contravariant).
        /// </summary>
        public static bool IsGenericAssignableWithVariance(Metadata.Type target, Metadata.Type source)
        {
            if (!target.IsGenericType || !source.IsGenericType || !target.GetGenericTypeDefinition().Equals(source.GetGenericTypeDefinition()))
                return false;
            Metadata.Type[] parameters = target.GetGenericTypeDefinition().GetGenericArguments();
            Metadata.Type[] targetArgs = target.GetGenericArguments();
            Metadata.Type[] sourceArgs = source.GetGenericArguments();
            return parameters.Select((p, i) =>
            {
                if (targetArgs[i].Equals(sourceArgs[i])) return true;
                GenericParameterAttributes variance = p.GenericParameterAttributes & GenericParameterAttributes.VarianceMask;
                if (variance == GenericParameterAttributes.Covariant) return !sourceArgs[i].IsValueType && targetArgs[i].IsAssignableFrom(sourceArgs[i]);
                if (variance == GenericParameterAttributes.Contravariant) return !targetArgs[i].IsValueType && sourceArgs[i].IsAssignableFrom(targetArgs[i]);
                return false;
            }).All(ok => ok);
        }
    }
}
