// Stands in for Assembly, AssemblyName and Module of Microsoft.VisualStudio.Debugger.Metadata (the debugger's
// metadata reader, LMR). Microsoft.MetadataReader.MetadataOnlyAssembly/MetadataOnlyModule implement them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.VisualStudio.Debugger.Metadata
{
    public abstract class Assembly
    {
        public abstract string FullName { get; }
        public abstract string Location { get; }
        public virtual string CodeBase { get { return new Uri(Location).AbsoluteUri; } }
        public abstract Module ManifestModule { get; }
        public abstract MethodInfo EntryPoint { get; }
        public abstract AssemblyName GetName();
        public abstract Type GetType(string name, bool throwOnError, bool ignoreCase);
        public Type GetType(string name) { return GetType(name, false, false); }
        public Type GetType(string name, bool throwOnError) { return GetType(name, throwOnError, false); }
        public abstract Type[] GetTypes();
        public abstract Stream GetManifestResourceStream(string name);
        /// <summary>The resource <paramref name="name"/> in the namespace of <paramref name="type"/>.</summary>
        public Stream GetManifestResourceStream(Type type, string name)
        {
            return GetManifestResourceStream(type == null || string.IsNullOrEmpty(type.Namespace) ? name : type.Namespace + "." + name);
        }
        public abstract IList<CustomAttributeData> GetCustomAttributesData();
        public override string ToString() { return FullName; }
    }

    public class AssemblyName
    {
        public AssemblyName() { }
        public AssemblyName(string assemblyName) { Inner = new System.Reflection.AssemblyName(assemblyName); }
        internal AssemblyName(System.Reflection.AssemblyName inner) { Inner = inner; }
        internal System.Reflection.AssemblyName Inner { get; private set; } = new System.Reflection.AssemblyName();

        public string Name { get { return Inner.Name; } set { Inner.Name = value; } }
        public Version Version { get { return Inner.Version; } set { Inner.Version = value; } }
        public CultureInfo CultureInfo { get { return Inner.CultureInfo; } set { Inner.CultureInfo = value; } }
        public string CultureName { get { return Inner.CultureName; } }
        public string FullName { get { return Inner.FullName; } }
        public string CodeBase { get { return Inner.CodeBase; } set { Inner.CodeBase = value; } }
        public System.Reflection.AssemblyNameFlags Flags { get { return Inner.Flags; } set { Inner.Flags = value; } }
        public ProcessorArchitecture ProcessorArchitecture { get { return (ProcessorArchitecture)(int)Inner.ProcessorArchitecture; } set { Inner.ProcessorArchitecture = (System.Reflection.ProcessorArchitecture)(int)value; } }

        /// <summary>Whether an assembly reference names the assembly defined as <paramref name="definition"/> (same simple name).</summary>
        public static bool ReferenceMatchesDefinition(AssemblyName reference, AssemblyName definition)
        {
            return System.Reflection.AssemblyName.ReferenceMatchesDefinition(reference.Inner, definition.Inner);
        }
        public byte[] GetPublicKey() { return Inner.GetPublicKey(); }
        public byte[] GetPublicKeyToken() { return Inner.GetPublicKeyToken(); }
        public void SetPublicKey(byte[] key) { Inner.SetPublicKey(key); }
        public void SetPublicKeyToken(byte[] token) { Inner.SetPublicKeyToken(token); }
        public override string ToString() { return FullName; }
    }

    public abstract class Module
    {
        public abstract Assembly Assembly { get; }
        public abstract string Name { get; }
        public abstract string FullyQualifiedName { get; }
        public abstract Guid ModuleVersionId { get; }
        public abstract int MetadataToken { get; }
        public abstract Type[] GetTypes();
        public abstract Type GetType(string className, bool throwOnError, bool ignoreCase);
        public Type GetType(string className) { return GetType(className, false, false); }
        public Type GetType(string className, bool throwOnError) { return GetType(className, throwOnError, false); }
        public abstract Type ResolveType(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract MethodBase ResolveMethod(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract FieldInfo ResolveField(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract MemberInfo ResolveMember(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract string ResolveString(int metadataToken);
        public abstract IList<CustomAttributeData> GetCustomAttributesData();
        public Type ResolveType(int metadataToken) { return ResolveType(metadataToken, null, null); }
        public MethodBase ResolveMethod(int metadataToken) { return ResolveMethod(metadataToken, null, null); }
        public FieldInfo ResolveField(int metadataToken) { return ResolveField(metadataToken, null, null); }
        public MemberInfo ResolveMember(int metadataToken) { return ResolveMember(metadataToken, null, null); }
        public override string ToString() { return Name; }
    }

}
