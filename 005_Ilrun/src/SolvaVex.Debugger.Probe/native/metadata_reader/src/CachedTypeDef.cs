using Microsoft.MetadataReader;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// A type definition (or an instantiation of one) that the <see cref="CachedReflectionFactory"/> keeps per module.
    /// </summary>
    internal class CachedTypeDef : MetadataOnlyCommonType
    {
        private readonly ModuleEntry m_moduleEntry;

        internal CachedTypeDef(MetadataOnlyModule scope, ModuleEntry moduleEntry, Token tokenTypeDef)
            : base(scope, tokenTypeDef)
        {
            m_moduleEntry = moduleEntry;
        }

        internal CachedTypeDef(MetadataOnlyModule scope, ModuleEntry moduleEntry, Token tokenTypeDef, Type[] typeArgs)
            : base(scope, tokenTypeDef, typeArgs)
        {
            m_moduleEntry = moduleEntry;
        }

        /// <summary>The cache entry of the module that defines the type.</summary>
        internal ModuleEntry CachedModule
        {
            get { return m_moduleEntry; }
        }
    }
}
