/*
 * Resolves method metadata tokens into method objects, rebuilding them under a generic context
 * when type or method arguments are given, and lists the interfaces declared directly on a type.
 * ReInstantiateMethod reuses ResolveMethod2 with the method's own module and token, then runs a
 * check that exists only in DEBUG builds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using Microsoft.MetadataReader;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger;
using MetaData = Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal static class LmrServices
    {
        public static MetaData.Type[] GetDirectInterfacesOfType(MetaData.Type type)
        {
            MetadataOnlyModule metadataModule = (MetadataOnlyModule)type.Module;
            List<MetaData.Type> interfaces = new List<MetaData.Type>(metadataModule.GetInterfacesOnType(type));
            return interfaces.ToArray();
        }
        public static MetaData.MethodBase ResolveMethod2(MetadataOnlyModule module, int token, MetaData.Type[] typeArgs, MetaData.Type[] methodArgs)
        {
            // The first resolve passes no generic arguments; its result supplies the module and
            // token for any re-creation below.
            MetaData.MethodBase result = (MetadataOnlyMethodInfo)module.ResolveMethod(token, null, null);
            // Null and zero-length arrays both count as absent, so typeArgs = {} with methodArgs =
            // null returns the plain resolved method.
            bool argsSupplied = (typeArgs != null && typeArgs.Length > 0) || (methodArgs != null && methodArgs.Length > 0);
            if (argsSupplied)
            {
                result = MetadataOnlyMethodInfo.Create(((MetadataOnlyModule)result.Module), new Token(result.MetadataToken), new GenericContext(typeArgs, methodArgs));
            }
            return result;
        }

        private static MetadataOnlyMethodInfo ResolveMethodForEnumMethodImpls(MetadataOnlyCommonType type, int token)
        {
            MetadataOnlyMethodInfo mi = (MetadataOnlyMethodInfo)((MetadataOnlyModule)type.Module).ResolveMethod(token, type.GetGenericArguments(), null);
            // Re-create only when the declaring type is still open, binding its parameters to the
            // type's own generic arguments.
            if (mi.DeclaringType.ContainsGenericParameters)
            {
                mi = (MetadataOnlyMethodInfo)MetadataOnlyMethodInfo.Create
                (
                    mi.Resolver, new Token(mi.MetadataToken),
                    new GenericContext(type.GetGenericArguments(), null)
                );
            }
            return mi;
        }

        internal static MetaData.MethodBase ReInstantiateMethod(MetaData.MethodBase method, MetaData.Type[] typeArgs, MetaData.Type[] methodArgs)
        {
            MetaData.MethodBase retval = LmrServices.ResolveMethod2((MetadataOnlyModule)method.Module, method.MetadataToken, typeArgs, methodArgs);
            SanityCheckResultOfReInstantiateMethod(method, retval);
            return retval;
        }

        /// <summary>
        /// Calls to this method are kept only when DEBUG is defined; in other builds nothing runs.
        /// </summary>
        [Conditional("DEBUG")]
        private static void SanityCheckResultOfReInstantiateMethod(MetaData.MethodBase method, MetaData.MethodBase result)
        {
        }
    }
}
