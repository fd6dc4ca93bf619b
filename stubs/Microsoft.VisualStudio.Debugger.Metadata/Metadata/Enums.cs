// Stands in for the enums of Microsoft.VisualStudio.Debugger.Metadata (the debugger's metadata reader, LMR),
// which mirror those of System.Reflection with the same values.
using System;

namespace Microsoft.VisualStudio.Debugger.Metadata
{
    [Flags]
    public enum BindingFlags
    {
        Default = 0, IgnoreCase = 1, DeclaredOnly = 2, Instance = 4, Static = 8, Public = 16, NonPublic = 32,
        FlattenHierarchy = 64, InvokeMethod = 256, CreateInstance = 512, GetField = 1024, SetField = 2048,
        GetProperty = 4096, SetProperty = 8192, PutDispProperty = 16384, PutRefDispProperty = 32768,
        ExactBinding = 65536, SuppressChangeType = 131072, OptionalParamBinding = 262144, IgnoreReturn = 16777216
    }

    [Flags]
    public enum MemberTypes
    {
        Constructor = 1, Event = 2, Field = 4, Method = 8, Property = 16, TypeInfo = 32, Custom = 64, NestedType = 128, All = 191
    }

    public enum TypeCode
    {
        Empty = 0, Object = 1, DBNull = 2, Boolean = 3, Char = 4, SByte = 5, Byte = 6, Int16 = 7, UInt16 = 8, Int32 = 9,
        UInt32 = 10, Int64 = 11, UInt64 = 12, Single = 13, Double = 14, Decimal = 15, DateTime = 16, String = 18
    }

    [Flags]
    public enum CallingConventions
    {
        Standard = 1, VarArgs = 2, Any = 3, HasThis = 32, ExplicitThis = 64
    }

    [Flags]
    public enum PortableExecutableKinds
    {
        NotAPortableExecutableImage = 0, ILOnly = 1, Required32Bit = 2, PE32Plus = 4, Unmanaged32Bit = 8, Preferred32Bit = 16
    }

    [Flags]
    public enum ExceptionHandlingClauseOptions
    {
        Clause = 0, Filter = 1, Finally = 2, Fault = 4
    }

    /// <summary>Member kinds the runtime adds to a type beyond its metadata (array methods).</summary>
    public enum RuntimeMemberTypes
    {
        None = 0, ArrayMethod = 1
    }


    public enum AssemblyContentType
    {
        Default = 0, WindowsRuntime = 1
    }

    public enum ProcessorArchitecture
    {
        None = 0, MSIL = 1, X86 = 2, IA64 = 3, Amd64 = 4, Arm = 5
    }

    /// <summary>Which parameters of a call are passed by reference (kept for reflection calls the interpreter maps).</summary>
    public struct ParameterModifier
    {
        readonly bool[] m_byRef;
        public ParameterModifier(int parameterCount) { m_byRef = new bool[parameterCount]; }
        public bool this[int index] { get { return m_byRef[index]; } set { m_byRef[index] = value; } }
    }

    public delegate bool MemberFilter(MemberInfo m, object filterCriteria);
}
