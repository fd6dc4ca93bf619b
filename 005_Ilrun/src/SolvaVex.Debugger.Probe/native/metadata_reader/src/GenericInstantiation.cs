using System.Linq;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// The key of a generic instantiation in the <see cref="CachedReflectionFactory"/>: a type definition and its type arguments.
    /// </summary>
    internal sealed class GenericInstantiation
    {
        private readonly CachedTypeDef m_definition;
        private readonly Type[] m_typeArgs;

        internal GenericInstantiation(CachedTypeDef definition, Type[] typeArgs)
        {
            m_definition = definition;
            m_typeArgs = typeArgs;
        }

        public override bool Equals(object obj)
        {
            var other = obj as GenericInstantiation;
            return other != null && ReferenceEquals(other.m_definition, m_definition) && other.m_typeArgs.SequenceEqual(m_typeArgs);
        }

        public override int GetHashCode()
        {
            int hash = m_definition.GetHashCode();
            foreach (Type t in m_typeArgs)
            {
                hash = unchecked(hash * 31 + (t == null ? 0 : t.GetHashCode()));
            }
            return hash;
        }
    }
}
