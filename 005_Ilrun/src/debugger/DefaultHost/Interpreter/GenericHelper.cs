using System.Linq;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// Moves types between a generic type definition and its instantiations, for virtual dispatch.
    /// </summary>
    internal static class GenericHelper
    {
        /// <summary>The generic type definition of an instantiated type; any other type itself.</summary>
        internal static Type GetRawType(Type type)
        {
            return type.IsGenericType && !type.IsGenericTypeDefinition ? type.GetGenericTypeDefinition() : type;
        }

        /// <summary>
        /// <paramref name="rawType"/>, written in terms of the type parameters of <paramref name="instantiatedType"/>'s
        /// definition (a base type or interface of it), with those parameters replaced by <paramref name="instantiatedType"/>'s arguments.
        /// </summary>
        internal static Type InstantiateGenericTypeArguments(Type instantiatedType, Type rawType)
        {
            if (!instantiatedType.IsGenericType || !rawType.ContainsGenericParameters)
            {
                return rawType;
            }
            return Substitute(rawType, instantiatedType.GetGenericArguments());
        }

        private static Type Substitute(Type type, Type[] typeArgs)
        {
            if (type.IsGenericParameter)
            {
                return type.DeclaringMethod == null && type.GenericParameterPosition < typeArgs.Length ? typeArgs[type.GenericParameterPosition] : type;
            }
            if (type.IsByRef)
            {
                return Substitute(type.GetElementType(), typeArgs).MakeByRefType();
            }
            if (type.IsPointer)
            {
                return Substitute(type.GetElementType(), typeArgs).MakePointerType();
            }
            if (type.IsArray)
            {
                Type element = Substitute(type.GetElementType(), typeArgs);
                return LmrPlumbing.IsVector(type) ? element.MakeArrayType() : element.MakeArrayType(type.GetArrayRank());
            }
            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition().MakeGenericType(type.GetGenericArguments().Select(t => Substitute(t, typeArgs)).ToArray());
            }
            return type;
        }
    }
}
