// Stands in for Microsoft.MetadataReader.DefaultFactory (the debugger's metadata reader, LMR): creates the objects
// for types and methods read from metadata. The interpreter subclasses it to cache them (CachedReflectionFactory).
using System;
using System.Reflection;
using System.Reflection.Adds;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.MetadataReader
{
    public class DefaultFactory
    {
        public virtual MetadataOnlyCommonType CreateSimpleType(MetadataOnlyModule scope, Token tokenTypeDef)
        {
            return new MetadataOnlyCommonType(scope, tokenTypeDef);
        }

        public virtual MetadataOnlyCommonType CreateGenericType(MetadataOnlyModule scope, Token tokenTypeDef, Metadata.Type[] typeArgs)
        {
            return new MetadataOnlyCommonType(scope, tokenTypeDef, typeArgs);
        }

        public virtual MetadataOnlyCommonType CreateVectorType(MetadataOnlyCommonType elementType)
        {
            return new MetadataOnlyVectorType(elementType);
        }

        /// <summary>The type a TypeRef token names; this factory resolves it at once.</summary>
        public virtual Metadata.Type CreateTypeRef(MetadataOnlyModule scope, Token tokenTypeRef)
        {
            return scope.ResolveTypeRefTarget(tokenTypeRef);
        }

        public virtual Metadata.MethodBase CreateMethodOrConstructor(MetadataOnlyModule resolver, Token methodDef, Metadata.Type[] typeArgs, Metadata.Type[] methodArgs)
        {
            var method = new MetadataOnlyMethodInfo(resolver, methodDef, typeArgs, methodArgs);
            if ((method.Attributes & MethodAttributes.RTSpecialName) != 0 &&
                (method.Name == ConstructorInfo.ConstructorName || method.Name == ConstructorInfo.TypeConstructorName))
            {
                return new MetadataOnlyConstructorInfo(method);
            }
            return method;
        }

        public virtual bool AreModulesEqual(MetadataOnlyModule module1, MetadataOnlyModule module2)
        {
            return module1.ModuleVersionId == module2.ModuleVersionId && string.Equals(module1.FullyQualifiedName, module2.FullyQualifiedName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Lets a subclass supply the body of <paramref name="method"/>; false leaves it to the metadata.</summary>
        public virtual bool TryCreateMethodBody(MetadataOnlyMethodInfo method, ref Metadata.MethodBody body)
        {
            return false;
        }
    }
}
