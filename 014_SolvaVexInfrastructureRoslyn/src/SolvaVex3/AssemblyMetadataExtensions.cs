/*
 * Reads an AssemblyMetadata's own identity and its referenced identities through reflection on
 * non-public members: a GetAssembly method, then an Identity property or an AssemblyReferences
 * field on the object it returns. Every reflection failure is caught and becomes null or an empty
 * array, so callers get no exceptions from these lookups.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Immutable;
using System.Reflection;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static class AssemblyMetadataExtensions
    {
        public static AssemblyIdentity GetIdentity(this AssemblyMetadata assemblyMetadata)
        {
            try
            {
                // A null from GetAssembly makes the next line throw, and the catch turns that into
                // null.
                var a = GetAssembly(assemblyMetadata);
                var identityProperty = a.GetType().GetProperty("Identity", BindingFlags.NonPublic | BindingFlags.Instance);
                return (AssemblyIdentity)identityProperty.GetValue(a);
            }
            catch
            {
                return null;
            }
        }

        public static ImmutableArray<AssemblyIdentity> GetReferencedAssembliesIdentities(this AssemblyMetadata assemblyMetadata)
        {
            // A null assembly is passed on, and GetAssemblyReferences' catch turns the resulting
            // exception into an empty array.
            return GetAssemblyReferences(GetAssembly(assemblyMetadata));
        }

        private static object GetAssembly(AssemblyMetadata assemblyMetadata)
        {
            try
            {
                // The null argument list invokes the method with no parameters.
                return assemblyMetadata.GetType().InvokeMember("GetAssembly", BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance, null, (object)assemblyMetadata, null);
            }
            catch
            {
                return null;
            }
        }

        private static ImmutableArray<AssemblyIdentity> GetAssemblyReferences(object peAssembly)
        {
            try
            {
                var fieldInfo = peAssembly.GetType().GetField("AssemblyReferences",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                // A missing field leaves fieldInfo null, so this throws and the catch returns
                // Empty.
                return (ImmutableArray<AssemblyIdentity>)fieldInfo.GetValue(peAssembly);
            }
            catch
            {
                return ImmutableArray<AssemblyIdentity>.Empty;
            }
        }
    }
}
