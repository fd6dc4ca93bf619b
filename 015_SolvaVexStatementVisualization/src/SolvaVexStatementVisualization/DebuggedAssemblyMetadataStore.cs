using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Decompilation;
using SolvaVex.Infrastructure.Roslyn;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// A store of <see cref="AssemblyMetadata"/>, representing source code of actual assemblies loaded by the debugger.
    /// This is a core component that allows us recreating Roslyn compilations from AppDomain-bound assemblies, and accompanies
    /// us through all forms of visualization, Locals, Watch, Pins, and History-wise.
    /// </summary>
    public class DebuggedAssemblyMetadataStore
    {
        /// <summary>
        /// Fires when our in-memory store of assemblies has been invalidated
        /// </summary>
        public event EventHandler AssembliesUnloaded = delegate { };

        private readonly IModuleLoadTracker _moduleLoadTracker;

        private readonly Dictionary<string, AssemblyMetadata> _assemblyMetadatas;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="moduleLoadTracker">A service which tracks for module loads and notified us with notifications</param>
        public DebuggedAssemblyMetadataStore(IModuleLoadTracker moduleLoadTracker)
        {
            // Keys ignore case, so paths that differ only in letter case share one metadata entry.
            _assemblyMetadatas = new Dictionary<string, AssemblyMetadata>(StringComparer.InvariantCultureIgnoreCase);
            _moduleLoadTracker = moduleLoadTracker;
        }

        /// <summary>
        /// Tries to find a loaded assembly according to its identity
        /// </summary>
        public AssemblyMetadata FindLoadedAssembly(AssemblyIdentity identity)
        {
            // The trick to the "FirstOrDefault() ?? FirstOrDefault()" is that the first highly prefers exact matches, which
            // do include a version number AND a public identity key. Nuget refers to their own Newtonsoft only with a version
            // number, and has no public key. Technically, they might not be the same, but release-wise, they sure are.
            var allLoadedAssemblies = FindLoadedAssembliesByName(identity.Name).ToArray();
            // Falls back to the first loaded assembly with the same simple name, which may be
            // another version. Returns null only when no assembly with that name is loaded.
            return allLoadedAssemblies.FirstOrDefault(candidate => AreEquivalent(identity, candidate.GetIdentity())) // Searching for equal version / key
                   ?? allLoadedAssemblies.FirstOrDefault(); // Failing to find an exact match, using a loose version / key
        }

        /// <summary>
        /// Finds loaded assemblies according to their simple name
        /// </summary>
        public IEnumerable<AssemblyMetadata> FindLoadedAssembliesByName(string simpleAssemblyName)
        {
            // Paths whose file no longer exists, or whose metadata has no identity, are filtered
            // out here.
            return _moduleLoadTracker.GetLoadedAssembliesBySimpleName(simpleAssemblyName)
                .Select(GetOrCreateAssemblyMetadata)
                .Where(md => md != null && md.GetIdentity() != null);
        }

        /// <summary>
        /// Creates (or gets an existing) assembly metadata at a given path
        /// </summary>
        public AssemblyMetadata GetOrCreateAssemblyMetadata(string assemblyPath)
        {
            if (_assemblyMetadatas.TryGetValue(assemblyPath, out var decompiledAssemblyModel))
                return decompiledAssemblyModel;

            // A missing file is not cached, so a later call for the same path checks the disk
            // again.
            if (!File.Exists(assemblyPath))
                return null;

            // Cached under the path as passed until Clear disposes it.
            return _assemblyMetadatas[assemblyPath] = AssemblyMetadata.CreateFromFile(assemblyPath);
        }

        /// <summary>
        /// Clears our cache of loaded assemblies. Happens when the debugger has terminated its execution.
        /// </summary>
        public void Clear()
        {
            // Metadata is disposed before the dictionary is emptied. Instances handed out earlier
            // must not be used afterwards.
            foreach (var assemblyMetadata in _assemblyMetadatas.Values)
                assemblyMetadata.Dispose();

            _assemblyMetadatas.Clear();
            // Raised after clearing, so handlers already see an empty store.
            AssembliesUnloaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Checks whether two assembly identities are not null and equivalent, when compared with the desktop comparer.
        /// </summary>
        private static bool AreEquivalent(AssemblyIdentity referencedAssembly, AssemblyIdentity candidate)
        {
            // A null identity never counts as equivalent, which sends FindLoadedAssembly to its
            // loose match.
            if (referencedAssembly == null || candidate == null)
                return false;

            return DesktopAssemblyIdentityComparer.Default.Compare(referencedAssembly, candidate) ==
                   AssemblyIdentityComparer.ComparisonResult.Equivalent;
        }
    }
}
