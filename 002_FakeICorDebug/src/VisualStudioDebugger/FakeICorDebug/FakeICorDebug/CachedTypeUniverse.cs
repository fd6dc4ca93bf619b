using System.Collections.Generic;
using System.Reflection.Adds;
using Ilrun;
using Microsoft.MetadataReader;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>The metadata of one debuggee app domain: the assemblies its types come from, and the interpreter host over them.</summary>
    class CachedTypeUniverse : DefaultUniverse
    {
        internal CachedTypeUniverse(IEnumerable<string> assemblyPaths, DefaultFactory factory, CorAppDomain appDomain)
            : base(assemblyPaths, factory)
        {
            AppDomain = appDomain;
        }

        public CorAppDomain AppDomain { get; private set; }

        /// <summary>The interpreter host over this universe (set by the <see cref="GlobalContext"/> of the host).</summary>
        internal IHost Host { get; set; }
    }
}
