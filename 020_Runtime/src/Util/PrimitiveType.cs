/*
 * Lists the primitive types the runtime supports and gives each one a PrimitiveType attribute that
 * describes it. Each member's number is its CorElementType code, so converting between the two
 * enums is a plain cast in either direction; for example,
 * (PrimitiveType)CorElementType.ELEMENT_TYPE_I4 is I4. The attribute's string properties hold C#
 * source text, such as a zero literal or a conversion method name, rather than runtime values.
 * Every member after R8 is an alias that shares a number with a member above it, so an alias adds
 * no new type.
 */
using System.Reflection.Adds;

namespace Ilrun
{
    /// <summary>
    /// Describes an enum of all the primitive types supported in the runtime.
    /// </summary>
    public enum PrimitiveType
    {
        /// <summary>
        /// Zero stands for no primitive type. Casting a non-primitive CorElementType, such as a
        /// class or array code, gives an unnamed value, not this member.
        /// </summary>
        [PrimitiveType(ExcludeFromGeneratedCode = true)]
        Invalid = 0,

        /// <summary>
        /// Bool computes as int under both signedness settings. Like Char, R4 and R8, it names no
        /// signed or unsigned equivalent.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(bool), 
            ComputationTypeSigned = typeof(int), 
            ComputationTypeUnsigned = typeof(int),
            Zero = "false",
            ConvertToMethod = "System.Convert.ToBoolean",
            ConvertFromBytes = "System.BitConverter.ToBoolean"
            )]
        Bool = (int)CorElementType.ELEMENT_TYPE_BOOLEAN,

        /// <summary>
        /// Char widens to int when computed as signed and to uint when computed as unsigned. The
        /// verbatim string keeps the backslash, so the Zero text is the four characters of a
        /// character literal.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(char),
            ComputationTypeSigned = typeof(int),
            ComputationTypeUnsigned = typeof(uint),
            Zero = @"'\0'",
            ConvertToMethod = "System.Convert.ToChar",
            ConvertFromBytes = "System.BitConverter.ToChar"
            )]
        Char = (int)CorElementType.ELEMENT_TYPE_CHAR,

        /// <summary>
        /// Types narrower than 32 bits compute in int or uint, so their arithmetic does not wrap at
        /// their own width. For example, two sbyte values of 100 add to 200 in int, and only a
        /// later conversion back to sbyte turns that into -56.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(sbyte),
            ComputationTypeSigned = typeof(int),
            ComputationTypeUnsigned = typeof(uint),
            Zero = "((sbyte)0)",
            ConvertToMethod = "System.Convert.ToSByte",
            ConvertFromBytes = "ToSByteInternal",
            SignedEquivelent = typeof(sbyte),
            UnsignedEquivelent = typeof(byte)
            )]
        I1 = (int)CorElementType.ELEMENT_TYPE_I1,

        [PrimitiveType(
            RuntimeType = typeof(short),
            ComputationTypeSigned = typeof(int),
            ComputationTypeUnsigned = typeof(uint),
            Zero = "((short)0)",
            ConvertToMethod = "System.Convert.ToInt16",
            ConvertFromBytes = "System.BitConverter.ToInt16",
            SignedEquivelent = typeof(short),
            UnsignedEquivelent = typeof(ushort)
            )]
        I2 = (int)CorElementType.ELEMENT_TYPE_I2,

        /// <summary>
        /// I4 is the narrowest type that computes at its own width. Its int and uint computation
        /// types are the same ones the narrower integers widen to.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(int),
            ComputationTypeSigned = typeof(int),
            ComputationTypeUnsigned = typeof(uint),
            Zero = "0",
            ConvertToMethod = "System.Convert.ToInt32",
            ConvertFromBytes = "System.BitConverter.ToInt32",
            SignedEquivelent = typeof(int),
            UnsignedEquivelent = typeof(uint)
            )]
        I4 = (int)CorElementType.ELEMENT_TYPE_I4,

        /// <summary>
        /// I8 and U8 use long and ulong both as computation types and as equivalents, so either
        /// 64-bit member has a signed and an unsigned view of the same width.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(long),
            ComputationTypeSigned = typeof(long),
            ComputationTypeUnsigned = typeof(ulong),
            Zero = "((long)0)",
            ConvertToMethod = "System.Convert.ToInt64",
            ConvertFromBytes = "System.BitConverter.ToInt64",
            SignedEquivelent = typeof(long),
            UnsignedEquivelent = typeof(ulong)
            )]
        I8 = (int)CorElementType.ELEMENT_TYPE_I8,

        [PrimitiveType(
            RuntimeType = typeof(System.IntPtr),
            ComputationTypeSigned = typeof(System.IntPtr),
            ComputationTypeUnsigned = typeof(System.UIntPtr),
            Zero = "IntPtr.Zero",
            ConvertFromBytes = "ToIntPtrInternal",
            SignedEquivelent = typeof(System.IntPtr),
            UnsignedEquivelent = typeof(System.UIntPtr)
            )]
        I = (int)CorElementType.ELEMENT_TYPE_I,

        [PrimitiveType(
            RuntimeType = typeof(byte),
            ComputationTypeSigned = typeof(int),
            ComputationTypeUnsigned = typeof(uint),
            Zero = "((byte)0)",
            ConvertToMethod = "System.Convert.ToByte",
            ConvertFromBytes = "ToByteInternal",
            SignedEquivelent = typeof(sbyte),
            UnsignedEquivelent = typeof(byte)
            )]
        U1 = (int)CorElementType.ELEMENT_TYPE_U1,

        /// <summary>
        /// Each unsigned member names the signed type of the same width as its SignedEquivelent. U2
        /// pairs with short in the same way that I2 pairs with ushort.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(ushort),
            ComputationTypeSigned = typeof(int),
            ComputationTypeUnsigned = typeof(uint),
            Zero = "((ushort)0)",
            ConvertToMethod = "System.Convert.ToUInt16",
            ConvertFromBytes = "System.BitConverter.ToUInt16",
            SignedEquivelent = typeof(short),
            UnsignedEquivelent = typeof(ushort)
            )]
        U2 = (int)CorElementType.ELEMENT_TYPE_U2,

        /// <summary>
        /// U4's Zero is written with a uint cast while I4's is a bare 0, because an unadorned
        /// integer literal has type int in C#.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(uint),
            ComputationTypeSigned = typeof(int),
            ComputationTypeUnsigned = typeof(uint),
            Zero = "((uint)0)",
            ConvertToMethod = "System.Convert.ToUInt32",
            ConvertFromBytes = "System.BitConverter.ToUInt32",
            SignedEquivelent = typeof(int),
            UnsignedEquivelent = typeof(uint)
            )]
        U4 = (int)CorElementType.ELEMENT_TYPE_U4,

        [PrimitiveType(
            RuntimeType = typeof(ulong),
            ComputationTypeSigned = typeof(long),
            ComputationTypeUnsigned = typeof(ulong),
            Zero = "((ulong)0)",
            ConvertToMethod = "System.Convert.ToUInt64",
            ConvertFromBytes = "System.BitConverter.ToUInt64",
            SignedEquivelent = typeof(long),
            UnsignedEquivelent = typeof(ulong)
            )]
        U8 = (int)CorElementType.ELEMENT_TYPE_U8,

        /// <summary>
        /// U has the same computation and equivalent types as I. Only RuntimeType, Zero and the
        /// ConvertFromBytes name tell the two apart.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(System.UIntPtr),
            ComputationTypeSigned = typeof(System.IntPtr),
            ComputationTypeUnsigned = typeof(System.UIntPtr),
            Zero = "UIntPtr.Zero",
            ConvertFromBytes = "ToUIntPtrInternal",
            SignedEquivelent = typeof(System.IntPtr),
            UnsignedEquivelent = typeof(System.UIntPtr)
            )]
        U = (int)CorElementType.ELEMENT_TYPE_U,

        /// <summary>
        /// The floating types compute as themselves whatever the signedness and name no integer
        /// equivalents. R4's Zero carries the F suffix so the literal is a float, not a double.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(float),
            ComputationTypeSigned = typeof(float),
            ComputationTypeUnsigned = typeof(float),
            Zero = "0.0F",
            ConvertToMethod = "System.Convert.ToSingle",
            ConvertFromBytes = "System.BitConverter.ToSingle"
            )]
        R4 = (int)CorElementType.ELEMENT_TYPE_R4,

        /// <summary>
        /// R8's Zero, 0.0, has no suffix, which C# already types as double.
        /// </summary>
        [PrimitiveType(
            RuntimeType = typeof(double),
            ComputationTypeSigned = typeof(double),
            ComputationTypeUnsigned = typeof(double),
            Zero = "0.0",
            ConvertToMethod = "System.Convert.ToDouble",
            ConvertFromBytes = "System.BitConverter.ToDouble"
            )]
        R8 = (int)CorElementType.ELEMENT_TYPE_R8,

        // The same types under the other names the code uses.
        Boolean = Bool, SByte = I1, Byte = U1, Int16 = I2, UInt16 = U2, Int32 = I4, UInt32 = U4, Int64 = I8, UInt64 = U8, IntPtr = I, UIntPtr = U,
        /// <summary>
        /// Each of these names has the same number as the member on its right. A switch over
        /// PrimitiveType therefore cannot hold case labels for both a name and its alias, because
        /// C# rejects them as duplicates.
        /// </summary>
        m_dBoolean = Bool, m_dChar = Char, m_dSByte = I1, m_dByte = U1, m_dShort = I2, m_dUShort = U2, m_dInt = I4, m_dUInt = U4,
        m_dLong = I8, m_dULong = U8, m_dIntPtr = I, m_dUIntPtr = U, m_dSingle = R4, m_dDouble = R8,
        _ELEMENT_TYPE_I = I, _ELEMENT_TYPE_U = U,
        /// <summary>
        /// All five names are zero, the same number as Invalid. CorElementType's END code is also
        /// zero, so casting it lands on this group.
        /// </summary>
        N = Invalid, None = Invalid, NotPrimitive = Invalid, ELEMENT_TYPE_END = Invalid, _ELEMENT_TYPE_END = Invalid,
    }
}
