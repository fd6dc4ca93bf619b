using Microsoft.MetadataReader;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// A type reference of a cached module. It resolves through its module entry, which remembers the answer, and
    /// forgets it when the module it resolved into is removed from the cache (<see cref="InvalidateCache"/>).
    /// </summary>
    internal class CachedTypeRef : TypeProxy
    {
        private readonly ModuleEntry m_moduleEntry;
        private Type m_resolved;

        internal CachedTypeRef(Token tokenTypeRef, ModuleEntry moduleEntry)
            : base(moduleEntry.Module, tokenTypeRef)
        {
            m_moduleEntry = moduleEntry;
        }

        public override Type GetResolvedType()
        {
            return m_resolved ?? (m_resolved = m_moduleEntry.ResolveTypeRef(this));
        }

        internal void InvalidateCache()
        {
            m_resolved = null;
        }
    }
}
