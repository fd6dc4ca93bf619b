// Stands in for the interfaces of System.Reflection.Adds (part of the debugger's metadata reader, LMR).
using Microsoft.VisualStudio.Debugger.Metadata;

namespace System.Reflection.Adds
{
    /// <summary>The set of assemblies types are resolved in, and its built-in and well-known types.</summary>
    public interface ITypeUniverse
    {
        Microsoft.VisualStudio.Debugger.Metadata.Type GetBuiltInType(CorElementType elementType);
        Microsoft.VisualStudio.Debugger.Metadata.Type GetKnownType(KnownType knownType);
        Microsoft.VisualStudio.Debugger.Metadata.Assembly GetSystemAssembly();
        Microsoft.VisualStudio.Debugger.Metadata.Assembly TryGetEntryPointAssembly();
        Microsoft.VisualStudio.Debugger.Metadata.Assembly ResolveAssembly(Microsoft.VisualStudio.Debugger.Metadata.AssemblyName name, bool throwOnError = true);
        /// <summary>The known type, or null when the universe's assemblies do not define it.</summary>
        Microsoft.VisualStudio.Debugger.Metadata.Type GetKnownTypeNoThrow(KnownType knownType);
        Microsoft.VisualStudio.Debugger.Metadata.Module ResolveModule(string fileName);
    }

    /// <summary>A type that stands for another one until it is resolved (a type reference).</summary>
    public interface ITypeProxy
    {
        Microsoft.VisualStudio.Debugger.Metadata.Type GetResolvedType();
    }

    public interface IAssembly2
    {
        ITypeUniverse TypeUniverse { get; }
    }

    /// <summary>What the interpreter asks of a type beyond reflection: whether it is a single-dimension, zero-based array.</summary>
    public interface ITypeForInterpreter
    {
        bool IsVector { get; }
    }

    public interface IFieldInfo2
    {
        /// <summary>The bytes a field with an RVA (HasFieldRVA) is initialised from.</summary>
        byte[] GetRvaField();
    }
}
