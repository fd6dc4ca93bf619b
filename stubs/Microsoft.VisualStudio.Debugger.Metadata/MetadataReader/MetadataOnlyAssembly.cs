// Stands in for Microsoft.MetadataReader.MetadataOnlyAssembly (the debugger's metadata reader, LMR): an assembly
// read from metadata, handing on to System.Reflection.MetadataLoadContext.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Adds;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.MetadataReader
{
    public class MetadataOnlyAssembly : Metadata.Assembly, IAssembly2
    {
        readonly DefaultUniverse m_universe;
        readonly System.Reflection.Assembly m_assembly;

        internal MetadataOnlyAssembly(DefaultUniverse universe, System.Reflection.Assembly assembly)
        {
            m_universe = universe;
            m_assembly = assembly;
        }

        internal System.Reflection.Assembly UnderlyingAssembly { get { return m_assembly; } }
        public ITypeUniverse TypeUniverse { get { return m_universe; } }
        public override string FullName { get { return m_assembly.FullName; } }
        public override string Location { get { return m_assembly.Location; } }
        public override Metadata.Module ManifestModule { get { return m_universe.WrapModule(m_assembly.ManifestModule); } }
        public override Metadata.MethodInfo EntryPoint { get { return (Metadata.MethodInfo)m_universe.WrapMethod(m_assembly.EntryPoint); } }
        public override Metadata.AssemblyName GetName() { return new Metadata.AssemblyName(m_assembly.GetName()); }
        public override Metadata.Type GetType(string name, bool throwOnError, bool ignoreCase) { return m_universe.Wrap(m_assembly.GetType(name, throwOnError, ignoreCase)); }
        public override Metadata.Type[] GetTypes() { return m_universe.Wrap(m_assembly.GetTypes()); }
        public override Stream GetManifestResourceStream(string name) { return m_assembly.GetManifestResourceStream(name); }
        public override IList<Metadata.CustomAttributeData> GetCustomAttributesData() { return m_universe.WrapAttributes(m_assembly.GetCustomAttributesData()); }
    }
}
