using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using MetadataAssembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using MetadataAssemblyName = Microsoft.VisualStudio.Debugger.Metadata.AssemblyName;

namespace Ilrun
{

    /// <summary>
    ///   Manages resource assemblies that need to be dynamically loaded for stuff like Exception messages.
    /// </summary>
    internal class ResourceAssemblyManager
    {
        /// <summary>
        /// Resolved resource assemblies keyed by culture name and created on first use. Null
        /// results are cached too, so a culture that failed to resolve is not tried again.
        /// </summary>
        Dictionary<string, MetadataAssembly> m_resourceAssemblies;

        bool IsCoreSystem(ITypeUniverse typeUniverse)
        {
            // To avoid a constraint in core environment on exposing mscorlib.LCID property...
            return typeUniverse.GetKnownType(KnownType.System_Globalization_CultureInfo).GetProperty("LCID") == null;
        }

        /// <summary>
        ///   Indicates that we don't need to load a separate resource assembly for stuff like Exception messages.
        /// </summary>
        /// <remarks>
        ///   This is strictly a perf consideration to avoid expensive tests for assembly existance when running in the
        /// core environment.
        /// </remarks>
        bool UseMscorlibAssemblyDirectlyForResources(bool fCoreSystem, CultureInfo culture)
        {
            // Outside the core system, LCID 0x409 reads resources straight from the system
            // assembly and skips the resolve.
            return !fCoreSystem && culture.LCID == 0x409;
        }

        internal MetadataAssembly GetMscorlibResourceAssembly(ITypeUniverse typeUniverse, CultureInfo culture, out string baseName)
        {
            bool fCoreSystem = IsCoreSystem(typeUniverse);
            string cultureName = culture.Name;
            if (UseMscorlibAssemblyDirectlyForResources(fCoreSystem, culture))
            {
                baseName = "mscorlib";
                return typeUniverse.GetSystemAssembly();
            }

            // look up assembly in our hash map. If not present, try to get it from the host. If 
            // this fails, use the system assembly
            if (m_resourceAssemblies == null)
            {
                m_resourceAssemblies = new Dictionary<string, MetadataAssembly>();
            }
            MetadataAssembly result;
            if (!m_resourceAssemblies.TryGetValue(cultureName, out result))
            {
                // The resource assembly name copies version, public key and token from the system
                // assembly, so only a matching build resolves.
                MetadataAssemblyName mscorlibName = typeUniverse.GetSystemAssembly().GetName();
                MetadataAssemblyName resourceAssemblyName = new MetadataAssemblyName(fCoreSystem ? "mscorlib.debug.resources" : "mscorlib.resources");
                resourceAssemblyName.CultureInfo = culture;
                resourceAssemblyName.Version = mscorlibName.Version;
                resourceAssemblyName.SetPublicKey(mscorlibName.GetPublicKey());
                resourceAssemblyName.SetPublicKeyToken(mscorlibName.GetPublicKeyToken());
                result = ResolveMscorlibResourceAssembly(typeUniverse, resourceAssemblyName);
                // Stored even when null, so later calls for this culture go straight to the
                // fallback.
                m_resourceAssemblies.Add(cultureName, result);
            }
            // baseName shape: core system with culture "de-DE" gives "mscorlib.debug.de-DE";
            // otherwise the two-letter code is used, giving "mscorlib.de".
            if (result != null)
            {
                if (fCoreSystem)
                {
                    baseName = String.Format(CultureInfo.InvariantCulture, "mscorlib.debug.{0}", cultureName);
                }
                else
                {
                    baseName = String.Format(CultureInfo.InvariantCulture, "mscorlib.{0}", culture.TwoLetterISOLanguageName);
                }
            }
            else
            {
                // No resource assembly for this culture, so resources come from the system
                // assembly.
                baseName = "mscorlib";
                return typeUniverse.GetSystemAssembly();
            }
            return result;
        }

        /// <summary>
        /// Get an appropriate resource assembly for the given assembly name
        /// </summary>
        public virtual MetadataAssembly ResolveMscorlibResourceAssembly(ITypeUniverse universe, MetadataAssemblyName assemblyName)
        {
            return universe.ResolveAssembly(assemblyName, false);
        }

    }
}
