// Stands in for System.Reflection.Adds.CorElementType (part of the debugger's metadata reader, LMR): the ECMA-335
// element types. The code spells them three ways (ELEMENT_TYPE_I4, I4, and the CLR names such as Object);
// all are members here, aliases of one value.
namespace System.Reflection.Adds
{
    public enum CorElementType : byte
    {
        End = 0x00, Void = 0x01, Bool = 0x02, Char = 0x03, SByte = 0x04, Byte = 0x05, Short = 0x06, UShort = 0x07,
        Int = 0x08, UInt = 0x09, Long = 0x0a, ULong = 0x0b, Float = 0x0c, Double = 0x0d, String = 0x0e, Pointer = 0x0f,
        ByRef = 0x10, ValueType = 0x11, Class = 0x12, GenericVar = 0x13, Array = 0x14, GenericInstantiation = 0x15,
        TypedByRef = 0x16, IntPtr = 0x18, UIntPtr = 0x19, FnPtr = 0x1b, Object = 0x1c, SzArray = 0x1d, MVar = 0x1e,
        CModReqd = 0x1f, CModOpt = 0x20, Internal = 0x21, Modifier = 0x40, Sentinel = 0x41, Pinned = 0x45, Type = 0x50, Enum = 0x55,

        VOID = Void, BOOLEAN = Bool, Boolean = Bool, CHAR = Char, I1 = SByte, U1 = Byte, I2 = Short, U2 = UShort,
        I4 = Int, U4 = UInt, I8 = Long, U8 = ULong, R4 = Float, R8 = Double, STRING = String, PTR = Pointer, Ptr = Pointer,
        BYREF = ByRef, VALUETYPE = ValueType, CLASS = Class, VAR = GenericVar, ARRAY = Array, GENERICINST = GenericInstantiation,
        TYPEDBYREF = TypedByRef, I = IntPtr, U = UIntPtr, FNPTR = FnPtr, OBJECT = Object, SZARRAY = SzArray, SZArray = SzArray,
        MVAR = MVar, TYPE = Type,

        ELEMENT_TYPE_END = End, ELEMENT_TYPE_VOID = Void, ELEMENT_TYPE_BOOLEAN = Bool, ELEMENT_TYPE_CHAR = Char,
        ELEMENT_TYPE_I1 = SByte, ELEMENT_TYPE_U1 = Byte, ELEMENT_TYPE_I2 = Short, ELEMENT_TYPE_U2 = UShort,
        ELEMENT_TYPE_I4 = Int, ELEMENT_TYPE_U4 = UInt, ELEMENT_TYPE_I8 = Long, ELEMENT_TYPE_U8 = ULong,
        ELEMENT_TYPE_R4 = Float, ELEMENT_TYPE_R8 = Double, ELEMENT_TYPE_STRING = String, ELEMENT_TYPE_PTR = Pointer,
        ELEMENT_TYPE_BYREF = ByRef, ELEMENT_TYPE_VALUETYPE = ValueType, ELEMENT_TYPE_CLASS = Class, ELEMENT_TYPE_VAR = GenericVar,
        ELEMENT_TYPE_ARRAY = Array, ELEMENT_TYPE_GENERICINST = GenericInstantiation, ELEMENT_TYPE_TYPEDBYREF = TypedByRef,
        ELEMENT_TYPE_I = IntPtr, ELEMENT_TYPE_U = UIntPtr, ELEMENT_TYPE_FNPTR = FnPtr, ELEMENT_TYPE_OBJECT = Object,
        ELEMENT_TYPE_SZARRAY = SzArray, ELEMENT_TYPE_MVAR = MVar, ELEMENT_TYPE_CMOD_REQD = CModReqd,
        ELEMENT_TYPE_CMOD_OPT = CModOpt, ELEMENT_TYPE_INTERNAL = Internal, ELEMENT_TYPE_MODIFIER = Modifier,
        ELEMENT_TYPE_SENTINEL = Sentinel, ELEMENT_TYPE_PINNED = Pinned, ELEMENT_TYPE_TYPE = Type, ELEMENT_TYPE_ENUM = Enum
    }
}
