// Stands in for the type classes of Microsoft.MetadataReader (the debugger's metadata reader, LMR):
// MetadataOnlyCommonType (a type definition or instantiation read from metadata), MetadataOnlyVectorType (T[])
// and TypeProxy (a type reference resolved on first use). Each names the MetadataLoadContext type it stands for;
// System.Reflection.MetadataLoadContext does the reading.
using System;
using System.Reflection.Adds;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.MetadataReader
{
    public class MetadataOnlyCommonType : Metadata.Type, ITypeForInterpreter
    {
        readonly MetadataOnlyModule m_resolver;
        readonly System.Type m_type;

        /// <summary>The type definition <paramref name="tokenTypeDef"/> of <paramref name="scope"/>.</summary>
        public MetadataOnlyCommonType(MetadataOnlyModule scope, Token tokenTypeDef)
            : this(scope, tokenTypeDef, null)
        {
        }

        /// <summary>The type definition <paramref name="tokenTypeDef"/>, instantiated over <paramref name="typeArgs"/> when given.</summary>
        public MetadataOnlyCommonType(MetadataOnlyModule scope, Token tokenTypeDef, Metadata.Type[] typeArgs)
        {
            m_resolver = scope;
            System.Type definition = scope.GetTypeDefinition(tokenTypeDef);
            m_type = typeArgs == null || typeArgs.Length == 0 || IsOwnParameters(definition, typeArgs)
                ? definition
                : definition.MakeGenericType(DefaultUniverse.Unwrap(typeArgs));
        }

        internal MetadataOnlyCommonType(MetadataOnlyModule scope, System.Type type)
        {
            m_resolver = scope;
            m_type = type;
        }

        internal override System.Type UnderlyingMetadataType { get { return m_type; } }
        internal override MetadataOnlyModule Resolver { get { return m_resolver; } }

        public virtual bool IsVector { get { return false; } }

        static bool IsOwnParameters(System.Type definition, Metadata.Type[] typeArgs)
        {
            System.Type[] parameters = definition.GetGenericArguments();
            if (parameters.Length != typeArgs.Length) return false;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!parameters[i].Equals(DefaultUniverse.Unwrap(typeArgs[i]))) return false;
            }
            return true;
        }
    }

    /// <summary>A single-dimension, zero-based array of <c>elementType</c>.</summary>
    public class MetadataOnlyVectorType : MetadataOnlyCommonType
    {
        public MetadataOnlyVectorType(MetadataOnlyCommonType elementType)
            : base(elementType.Resolver, elementType.UnderlyingMetadataType.MakeArrayType())
        {
        }

        public override bool IsVector { get { return true; } }
    }

    /// <summary>A type reference: stands for the type it resolves to, resolving on first use.</summary>
    public abstract class TypeProxy : Metadata.Type, ITypeProxy
    {
        readonly MetadataOnlyModule m_resolver;
        readonly Token m_typeRef;
        Metadata.Type m_resolved;

        protected TypeProxy(MetadataOnlyModule resolver, Token typeRef)
        {
            m_resolver = resolver;
            m_typeRef = typeRef;
        }

        public Token TypeRefToken { get { return m_typeRef; } }

        /// <summary>The type the reference names, looked up in the universe each time (no caching).</summary>
        public Metadata.Type BaseGetResolvedType()
        {
            return m_resolver.ResolveTypeRefTarget(m_typeRef);
        }

        /// <summary>The resolved type; subclasses may cache or invalidate it.</summary>
        public virtual Metadata.Type GetResolvedType()
        {
            return m_resolved ?? (m_resolved = BaseGetResolvedType());
        }

        internal override System.Type UnderlyingMetadataType { get { return GetResolvedType().UnderlyingMetadataType; } }
        internal override MetadataOnlyModule Resolver { get { return GetResolvedType().Resolver; } }
    }
}
