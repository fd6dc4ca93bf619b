/*
 * When a non-portable assembly references a portable class library, yields one metadata reference
 * for each DLL in the first .NET Framework Facades folder found under Reference Assemblies; in
 * every other case it yields nothing. A library counts as portable when one of its referenced
 * identities is System.Runtime with the expected public key token, read through
 * AssemblyMetadataExtensions. The method is a lazy iterator, so the checks and the directory
 * listing run each time the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static class PortableClassLibraryReferenceHelper
    {
        /// <summary>
        /// Compared byte by byte with the token of an identity named System.Runtime in
        /// IsSystemRuntime; the mscorlib field below serves IsMscorlib the same way.
        /// </summary>
        private static readonly ImmutableArray<byte> SystemRuntimePublicKeyToken = ImmutableArray.Create<byte>(0xB0, 0x3F, 0x5F, 0x7F, 0x11, 0xD5, 0x0A, 0x3A);

        private static readonly ImmutableArray<byte> MscorlibPublicKeyToken = ImmutableArray.Create<byte>(0xB7, 0x7A, 0x5C, 0x56, 0x19, 0x34, 0xE0, 0x89);

        private static bool NeedToAddPortableFacadeLibraries(AssemblyMetadata assembly, List<AssemblyMetadata> referencedAssemblies)
        {
            return !IsPortableClassLibrary(assembly) &&
                   referencedAssemblies.Any(IsPortableClassLibrary);
        }

        private static string GetReferenceAssembliesPath()
        {
            // The x86 Program Files variable is preferred, with a fallback to the plain one when
            // it is unset or empty; null is returned when neither is set.
            string referenceAssemblyRootFolder = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (string.IsNullOrEmpty(referenceAssemblyRootFolder))
            {
                referenceAssemblyRootFolder = Environment.GetEnvironmentVariable("ProgramFiles");
            }

            if (string.IsNullOrEmpty(referenceAssemblyRootFolder))
            {
                return null;
            }

            return Path.Combine(referenceAssemblyRootFolder, "Reference Assemblies", "Microsoft", "Framework", ".NETFramework");
        }

        public static IEnumerable<PortableExecutableReference> GetFacadeReferences(
            AssemblyMetadata assembly,
            List<AssemblyMetadata> referencedAssemblies)
        {
            // Facades are only added when the assembly itself is not portable and at least one of
            // its references is.
            if (!NeedToAddPortableFacadeLibraries(assembly, referencedAssemblies))
            {
                yield break;
            }

            // The mscorlib reference must be present by name and token, or nothing is yielded.
            var mscorlib = referencedAssemblies.FirstOrDefault(r => IsMscorlib(r.GetIdentity()));
            if (mscorlib == null)
            {
                yield break;
            }

            string facadesDirectory;
            if (!GetFacadesDirectory(mscorlib, out facadesDirectory))
            {
                yield break;
            }

            string[] facadeFiles;
            // The file list is gathered into an array first because yield return may not sit
            // inside a try block that has a catch clause; a listing failure ends the sequence
            // empty.
            try
            {
                facadeFiles = Directory.GetFiles(facadesDirectory, "*.dll", SearchOption.TopDirectoryOnly);
            }
            catch
            {
                yield break;
            }

            foreach (string dll in facadeFiles)
            {
                yield return MetadataReference.CreateFromFile(dll);
            }
        }

        private static bool GetFacadesDirectory(AssemblyMetadata mscorlib, out string facadesDirectory)
        {
            string referenceAssemblyFolder = GetReferenceAssembliesPath();
            // Versions are tried newest first and the first existing Facades folder wins, e.g.
            // with v4.6 absent and v4.5.2 present, v4.5.2 is used.
            string[] dotnetVersionsToTry = { "v4.6", "v4.5.2", "v4.5.1", "v4.5", "v4" };

            foreach (string dotnetVersion in dotnetVersionsToTry)
            {
                facadesDirectory = Path.Combine(referenceAssemblyFolder, dotnetVersion, "Facades");
                if (Directory.Exists(facadesDirectory))
                {
                    return true;
                }
            }

            facadesDirectory = null;
            return false;
        }

        private static bool IsPortableClassLibrary(AssemblyMetadata md)
        {
            // Reflection failures give an empty identity list, so such an assembly counts as
            // non-portable.
            return HasSystemRuntime(md.GetReferencedAssembliesIdentities());
        }

        private static bool HasSystemRuntime(IEnumerable<AssemblyIdentity> identities)
        {
            return identities.Any(IsSystemRuntime);
        }

        private static bool IsMscorlib(AssemblyIdentity identity)
        {
            // The name match is ordinal and case-sensitive, and every token byte must match.
            return string.Equals(identity.Name, "mscorlib", StringComparison.Ordinal) &&
                identity.PublicKeyToken.SequenceEqual(MscorlibPublicKeyToken);
        }

        private static bool IsSystemRuntime(AssemblyIdentity identity)
        {
            return string.Equals(identity.Name, "System.Runtime", StringComparison.Ordinal) &&
                identity.PublicKeyToken.SequenceEqual(SystemRuntimePublicKeyToken);
        }
    }
}
