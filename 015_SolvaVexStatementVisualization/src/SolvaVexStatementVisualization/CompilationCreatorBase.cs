using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Decompilation;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Base implementation for creating Roslyn compilations of debugged assemblies.
    /// </summary>
    public class CompilationCreatorBase
    {
        /// <summary>
        /// A store of all our current debugged assemblies, keyed by their full path.
        /// </summary>
        protected readonly DebuggedAssemblyMetadataStore _debuggedAssemblyStore;

        /// <summary>
        /// A cache for our compilations, keyed by the AssemblyIdentity, for constant-time retrieval.
        /// </summary>
        protected readonly Dictionary<AssemblyIdentity, Compilation> _cachedCompilations;

        /// <summary>
        /// Ctor 
        /// </summary>
        public CompilationCreatorBase(IModuleLoadTracker moduleLoadTracker)
        {
            // Entries are never evicted here. Two paths with the same identity share one cached
            // compilation.
            _cachedCompilations = new Dictionary<AssemblyIdentity, Compilation>();
            _debuggedAssemblyStore = new DebuggedAssemblyMetadataStore(moduleLoadTracker);
        }

        /// <summary>
        /// Gets or creates a new compilation object which represents the passed assembly, if possible
        /// </summary>
        public Compilation GetOrCreateCompilation(string assemblyFullPath)
        {
            var assembly = FindCurrentlyExecutingAssembly(assemblyFullPath);
            // Returns null for a null path, a missing file or metadata without an identity, so
            // callers must handle null.
            if (assembly == null || assembly.GetIdentity() == null)
                return null;

            // Returning from the dictionary if cached
            return _cachedCompilations.GetOrCreateValue(assembly.GetIdentity(), _ => CreateCompilation(assembly));
        }

        // Create a compilation from all referenced assemblies + the current one
        // Private, because each specific implementation will have to call it in a different way, as this
        // is initialized in a single call.
        private Compilation CreateCompilation(AssemblyMetadata assembly)
        {
            // Holds every transitively referenced assembly that is currently loaded, with the
            // assembly itself appended last.
            var references = EnumerableExtensions.Append(GetReferencedAssemblies(assembly.GetIdentity()),
                assembly.GetReference());

            // Named after the assembly's simple name. No syntax trees are added here, only
            // metadata references.
            return CSharpCompilation.Create(assembly.GetIdentity().Name, options: GetCompilationOptions())
                .AddReferences(references)
                .WithImportPrivateMembers(); // We need to use this to get private members, for locals visualization, for example
        }

        private CSharpCompilationOptions GetCompilationOptions()
        {
            // The desktop comparer lets references that differ by version or key unify the way
            // .NET Framework binding does, matching FindLoadedAssembly.
            return new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                assemblyIdentityComparer: DesktopAssemblyIdentityComparer.Default);
        }

        // Gets the currently executing assembly, according to its full path.
        private AssemblyMetadata FindCurrentlyExecutingAssembly(string currentAssemblyFullPath)
        {
            // In case of a MalformedDataValue, we won't have this information
            if (currentAssemblyFullPath == null)
                return null;

            return _debuggedAssemblyStore.GetOrCreateAssemblyMetadata(currentAssemblyFullPath);
        }

        // Retrieves all referenced assemblies by their assembly identities.
        private IEnumerable<MetadataReference> GetReferencedAssemblies(AssemblyIdentity identity)
        {
            // Identities that are not loaded resolve to null and are dropped, so missing
            // dependencies shrink the reference set instead of failing.
            var dependencies = identity.Traverse(GetReferencedAssemblyIdentities)
                .Select(FindAssembly)
                .WhereNotNull()
                .ToList();

            // Facades are computed from the root assembly's loaded metadata together with the
            // resolved dependencies.
            return dependencies.Select(m => m.GetReference())
                .Concat(PortableClassLibraryReferenceHelper.GetFacadeReferences(FindAssembly(identity), dependencies));
        }

        private AssemblyMetadata FindAssembly(AssemblyIdentity assembly)
        {
            return _debuggedAssemblyStore.FindLoadedAssembly(assembly);
        }

        // Gets referenced assemblies of an assembly identity
        private IEnumerable<AssemblyIdentity> GetReferencedAssemblyIdentities(AssemblyIdentity assemblyIdentity)
        {
            // Returning empty rather than null ends the traversal at this node.
            if (assemblyIdentity == null)
                return Enumerable.Empty<AssemblyIdentity>();

            var assemblyFullPath = FindAssembly(assemblyIdentity);
            // An identity that is not loaded contributes no further references.
            if (assemblyFullPath == null)
                return Enumerable.Empty<AssemblyIdentity>();

            return assemblyFullPath.GetReferencedAssembliesIdentities();
        }
    }
}
