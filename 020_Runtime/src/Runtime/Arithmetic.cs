using System;
using System.Diagnostics;

using ReflectionAdds;

namespace Ilrun
{
    /// <summary>
    /// Provides the underlying implementation for various PrimitiveValue methods
    /// </summary>
    internal static partial class PrimitiveImpl
    {
        // Given a primitive type, returns the corresponding size in bytes
        internal static int GetSize(PrimitiveType pt)
        {
            // Sizes are the in-memory widths of the matching CLR types. GetCompositeType compares
            // these numbers to pick the wider operand, so changing one entry changes which type
            // wins a binary operation. Invalid, or any value outside the enum, reaches the default
            // and throws ArgumentException rather than returning zero.
            switch (pt)
            {
                // Bool counts as one byte, which matches the single byte
                // BitConverter.GetBytes(bool) produces in GetBytes and the one byte
                // GetValueFromBytes reads back.
                case (PrimitiveType.Bool):
                    return 1;
                // Char is a 16-bit UTF-16 code unit, so it has the same width as I2 and U2, and
                // GetValidMaskForType gives it the same 0xFFFF mask.
                case (PrimitiveType.Char):
                    return 2;
                case (PrimitiveType.I1):
                    return 1;
                case (PrimitiveType.U1):
                    return 1;
                case (PrimitiveType.I2):
                    return 2;
                case (PrimitiveType.U2):
                    return 2;
                case (PrimitiveType.I4):
                    return 4;
                case (PrimitiveType.U4):
                    return 4;
                case (PrimitiveType.I8):
                    return 8;
                case (PrimitiveType.U8):
                    return 8;
                case (PrimitiveType.R4):
                    return 4;
                case (PrimitiveType.R8):
                    return 8;
                case (PrimitiveType.I):
                    return System.IntPtr.Size;
                case (PrimitiveType.U):
                    return System.UIntPtr.Size;
                default:
                    throw new System.ArgumentException("Operation not valid for type passed in");
            }
        }

        // Given a PrimitiveType determines whether the type is valid (versus Invalid)
        internal static bool IsValidPrimitiveType(PrimitiveType pt)
        {
            // Accepts the same fourteen concrete types that GetSize and GetDefaultValue handle.
            // Invalid, or any value outside the enum, falls to the default and yields false
            // instead of throwing, so a caller can test a type here before calling one of the
            // throwing helpers.
            switch (pt)
            {
                case (PrimitiveType.Bool):
                    return true;
                case (PrimitiveType.Char):
                    return true;
                case (PrimitiveType.I1):
                    return true;
                case (PrimitiveType.U1):
                    return true;
                case (PrimitiveType.I2):
                    return true;
                case (PrimitiveType.U2):
                    return true;
                case (PrimitiveType.I4):
                    return true;
                case (PrimitiveType.U4):
                    return true;
                case (PrimitiveType.I8):
                    return true;
                case (PrimitiveType.U8):
                    return true;
                case (PrimitiveType.R4):
                    return true;
                case (PrimitiveType.R8):
                    return true;
                case (PrimitiveType.I):
                    return true;
                case (PrimitiveType.U):
                    return true;
                default:
                    return false;
            }
        }

        // Given a PrimitiveType returns the type name;
        internal static string GetNameOfPrimitiveType(PrimitiveType pt)
        {
            // Returns the full CLR name, for example "System.Int32" for I4 and "System.IntPtr" for
            // I. These are exactly the strings GetPrimitiveTypeFromSystemType(string, bool)
            // matches, so passing the name back through that method yields the original
            // PrimitiveType.
            switch (pt)
            {
                case (PrimitiveType.Bool):
                    return typeof(bool).FullName;
                case (PrimitiveType.Char):
                    return typeof(char).FullName;
                case (PrimitiveType.I1):
                    return typeof(System.SByte).FullName;
                case (PrimitiveType.U1):
                    return typeof(System.Byte).FullName;
                case (PrimitiveType.I2):
                    return typeof(short).FullName;
                case (PrimitiveType.U2):
                    return typeof(ushort).FullName;
                case (PrimitiveType.I4):
                    return typeof(int).FullName;
                case (PrimitiveType.U4):
                    return typeof(uint).FullName;
                case (PrimitiveType.I8):
                    return typeof(long).FullName;
                case (PrimitiveType.U8):
                    return typeof(ulong).FullName;
                case (PrimitiveType.R4):
                    return typeof(float).FullName;
                case (PrimitiveType.R8):
                    return typeof(double).FullName;
                case (PrimitiveType.I):
                    return typeof(System.IntPtr).FullName;
                case (PrimitiveType.U):
                    return typeof(System.UIntPtr).FullName;
                // Invalid has no CLR type and throws ArgumentException here.
                default:
                    throw new System.ArgumentException("Operation not valid for type passed in");
            }
        }

        // Given a primitive value, converts it to an array of bytes.
        internal static byte[] GetBytes(PrimitiveValue pv)
        {
            pv = ResolveIntPtr(pv);

            // I1 and U1 are answered here with a single byte so the result length equals GetSize
            // for those types; for example sbyte -1 yields the one byte 0xFF, and byte 200 yields
            // 200.
            switch (pv.PrimType)
            {
                    // Don't rely on converions to short because on little-endian machines the unused high-order bits
                    //  may be garbage so that unsigned numbers become signed and numbers whose high bit is 1 become
                    //  negative.  On BIG-ENDIAN machines, every conversion will give the wrong answer.
                case (PrimitiveType.I1):
                    return new byte[] { (byte)(sbyte)(pv.BoxedValue) };
                case (PrimitiveType.U1):
                    return new byte[] { (byte)(pv.BoxedValue) };
            }

            // Every remaining type is written by BitConverter, which lays bytes out in the host
            // byte order; on a little-endian host an I4 of 0x01020304 gives 04 03 02 01, and
            // GetValueFromBytes reads the same order back, so a round trip through both methods
            // returns the original value.
            switch (pv.PrimType)
            {
                case (PrimitiveType.Bool):
                    // BitConverter writes a bool as one byte, 1 for true and 0 for false.
                    return System.BitConverter.GetBytes((bool)pv.BoxedValue);
                case (PrimitiveType.Char):
                    // A char is written as its two UTF-16 bytes, so 'A' on a little-endian host
                    // gives 0x41 0x00.
                    return System.BitConverter.GetBytes((char)pv.BoxedValue);
                case (PrimitiveType.I1):
                    return System.BitConverter.GetBytes((short)(((sbyte)(pv.BoxedValue))));
                case (PrimitiveType.U1):
                    return System.BitConverter.GetBytes((short)(((byte)(pv.BoxedValue))));
                case (PrimitiveType.I2):
                    return System.BitConverter.GetBytes((short)(pv.BoxedValue));
                case (PrimitiveType.U2):
                    return System.BitConverter.GetBytes((ushort)(pv.BoxedValue));
                case (PrimitiveType.I4):
                    return System.BitConverter.GetBytes((int)(pv.BoxedValue));
                case (PrimitiveType.U4):
                    return System.BitConverter.GetBytes((uint)(pv.BoxedValue));
                case (PrimitiveType.I8):
                    return System.BitConverter.GetBytes((long)(pv.BoxedValue));
                case (PrimitiveType.U8):
                    return System.BitConverter.GetBytes((ulong)(pv.BoxedValue));
                case (PrimitiveType.R4):
                    // Floats are written as their IEEE bit pattern, four bytes for R4 and eight
                    // for R8, so NaN payloads and negative zero survive a round trip.
                    return System.BitConverter.GetBytes((float)(pv.BoxedValue));
                case (PrimitiveType.R8):
                    return System.BitConverter.GetBytes((double)(pv.BoxedValue));
                default:
                    throw new System.ArgumentException("Operation not valid for type passed in");
            }
        }



        // Given a primitive type and an array of bytes, returns a corresponding primitive value
        internal static PrimitiveValue GetValueFromBytes(PrimitiveType pt, byte[] bytes)
        {
            // Every branch reads from index 0 and tags the result with pt, so the array must hold
            // at least GetSize(pt) bytes; a shorter array makes the BitConverter calls throw an
            // ArgumentException or one of its subclasses, and the single-byte readers throw
            // IndexOutOfRangeException. Extra trailing bytes are ignored, so an eight-byte buffer
            // read as I4 uses only its first four.
            switch (pt)
            {
                case (PrimitiveType.Bool):
                    // ToBoolean treats any nonzero first byte as true, so a buffer starting with 2
                    // reads back as true even though GetBytes only ever writes 0 or 1.
                    return new PrimitiveValue(System.BitConverter.ToBoolean(bytes, 0), pt);
                case (PrimitiveType.Char):
                    // Two bytes are combined in host byte order, the reverse of GetBytes for Char.
                    return new PrimitiveValue(System.BitConverter.ToChar(bytes, 0), pt);
                case (PrimitiveType.I1):
                    // Cannot use BitConverter, because target machine may be little-endian.
                    //   Instead, only consider lower-order bytes.
                    return new PrimitiveValue(ToSByteInternal(bytes, 0), pt);
                case (PrimitiveType.U1):
                    // Cannot use BitConverter, because target machine may be little-endian.
                    //   Instead, only consider lower-order bytes.
                    return new PrimitiveValue(ToByteInternal(bytes, 0), pt);
                case (PrimitiveType.I2):
                    return new PrimitiveValue(System.BitConverter.ToInt16(bytes, 0), pt);
                case (PrimitiveType.U2):
                    return new PrimitiveValue(System.BitConverter.ToUInt16(bytes, 0), pt);
                case (PrimitiveType.I4):
                    return new PrimitiveValue(System.BitConverter.ToInt32(bytes, 0), pt);
                case (PrimitiveType.U4):
                    return new PrimitiveValue(System.BitConverter.ToUInt32(bytes, 0), pt);
                case (PrimitiveType.I8):
                    return new PrimitiveValue(System.BitConverter.ToInt64(bytes, 0), pt);
                case (PrimitiveType.U8):
                    return new PrimitiveValue(System.BitConverter.ToUInt64(bytes, 0), pt);
                case (PrimitiveType.R4):
                    return new PrimitiveValue(System.BitConverter.ToSingle(bytes, 0), pt);
                case (PrimitiveType.R8):
                    return new PrimitiveValue(System.BitConverter.ToDouble(bytes, 0), pt);
                case (PrimitiveType.I):
                    // Resolve to the underlying sized type and work from there
                    return new PrimitiveValue(ToIntPtrInternal(bytes, 0), pt);
                case (PrimitiveType.U):
                    // Resolve to the underlying sized type and work from there
                    return new PrimitiveValue(ToUIntPtrInternal(bytes, 0), pt);
                // Invalid, and any value outside the enum, throws ArgumentException without
                // touching the array.
                default:
                    throw new System.ArgumentException("Operation not valid for type passed in");
            }
        }

        // Given a primitive value, determines whether the primitive value "is true"
        // (that is, converting it to bool will yield true)
        internal static bool IsTrue(PrimitiveValue pv)
        {
            // Each numeric type counts as true exactly when it differs from zero. For floats this
            // makes NaN true, because NaN != 0.0 holds, while both +0.0 and -0.0 are false.
            // ConvertUnsafe relies on this method for every conversion to Bool.
            switch (pv.PrimType)
            {
                case (PrimitiveType.Bool):
                    return (bool)(pv.BoxedValue);
                case (PrimitiveType.Char):
                    return (char)(pv.BoxedValue) != 0;
                case (PrimitiveType.I1):
                    return (sbyte)(pv.BoxedValue) != 0;
                case (PrimitiveType.U1):
                    return (byte)(pv.BoxedValue) != 0;
                case (PrimitiveType.I2):
                    return (short)(pv.BoxedValue) != 0;
                case (PrimitiveType.U2):
                    return (ushort)(pv.BoxedValue) != 0;
                case (PrimitiveType.I4):
                    return (int)(pv.BoxedValue) != 0;
                case (PrimitiveType.U4):
                    return (uint)(pv.BoxedValue) != 0;
                case (PrimitiveType.I8):
                    return (long)(pv.BoxedValue) != 0;
                case (PrimitiveType.U8):
                    return (ulong)(pv.BoxedValue) != 0;
                case (PrimitiveType.R4):
                    return (float)(pv.BoxedValue) != 0.0f;
                case (PrimitiveType.R8):
                    return (double)(pv.BoxedValue) != 0.0;
                // A pointer is true when it is not IntPtr.Zero, so any non-null address counts as
                // true.
                case (PrimitiveType.I):
                    return (System.IntPtr)(pv.BoxedValue) != System.IntPtr.Zero;
                case (PrimitiveType.U):
                    return (System.UIntPtr)(pv.BoxedValue) != System.UIntPtr.Zero;
            }

            // Invalid and unknown types find no case in the switch and throw here.
            throw new System.ArgumentException("Operation not valid for type passed in");
        }



        /// <summary>
        /// Converts pv to pt with plain C# casts, which in the default unchecked context wrap
        /// integers instead of throwing and truncate floats toward zero: I4 300 to U1 gives 44 (300
        /// - 256), and R8 -3.7 to I4 gives -3. SetupOperation calls this to bring every operand to
        /// the common arithmetic type before an operator runs. Bool is handled separately in both
        /// directions, and pointer-sized sources are resolved to fixed-size types before the main
        /// switch.
        /// </summary>
        internal static unsafe PrimitiveValue ConvertUnsafe(PrimitiveValue pv, PrimitiveType pt)
        {
            // If the primitive types are identical, no conversion is needed.
            if (pv.PrimType == pt)
                return pv;

            // Conversions from Bool are handled separately.
            if (pv.PrimType == PrimitiveType.Bool)
            {
                // Bool maps to 1 or 0 in every target type, so true becomes 1, 1.0f or an IntPtr
                // of 1. Bool to Bool never reaches this switch because equal types returned above.
                bool value = (bool)(pv.BoxedValue);

                switch (pt)
                {
                    case (PrimitiveType.Char):
                        return new PrimitiveValue((char)((value) ? 1 : 0));
                    case (PrimitiveType.I1):
                        return new PrimitiveValue((sbyte)((value) ? 1 : 0));
                    case (PrimitiveType.U1):
                        return new PrimitiveValue((byte)((value) ? 1 : 0));
                    case (PrimitiveType.I2):
                        return new PrimitiveValue((short)((value) ? 1 : 0));
                    case (PrimitiveType.U2):
                        return new PrimitiveValue((ushort)((value) ? 1 : 0));
                    case (PrimitiveType.I4):
                        return new PrimitiveValue((int)((value) ? 1 : 0));
                    case (PrimitiveType.U4):
                        return new PrimitiveValue((uint)((value) ? 1 : 0));
                    case (PrimitiveType.I8):
                        return new PrimitiveValue((long)((value) ? 1 : 0));
                    case (PrimitiveType.U8):
                        return new PrimitiveValue((ulong)((value) ? 1 : 0));
                    case (PrimitiveType.R4):
                        return new PrimitiveValue((float)((value) ? 1 : 0));
                    case (PrimitiveType.R8):
                        return new PrimitiveValue((double)((value) ? 1 : 0));
                    case (PrimitiveType.I):
                        return new PrimitiveValue((System.IntPtr)((value) ? 1 : 0));
                    case (PrimitiveType.U):
                        return new PrimitiveValue((System.UIntPtr)((value) ? 1 : 0));
                }

                // Unknown targets such as Invalid throw ArgumentException.
                throw new System.ArgumentException("Operation not valid for type passed in");
            }

            // Conversions to Bool are abnormal because of the possibility of exceptions--handle these cases here
            //  and return
            if (pt == PrimitiveType.Bool)
                return new PrimitiveValue(IsTrue(pv));

            // For any other conversion, the conversion will be smooth sailing.
            pv = ResolveIntPtr(pv);

            // Test out every possibility of the current primitive value being the "from" type.
            //   Unlike ConvertSafe, no overflow concerns here
            switch (pv.PrimType)
            {
                case (PrimitiveType.Char):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.R4):
                            // A char converts to float exactly, so 'A' becomes 65.0f.
                            return new PrimitiveValue((float)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((char)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            // The code unit is widened to int or uint first and then wrapped in a
                            // pointer, so 'A' gives a pointer value of 65.
                            return new PrimitiveValue((System.IntPtr)((int)((char)(pv.BoxedValue))));
                        case (PrimitiveType.U):
                            return new PrimitiveValue((System.UIntPtr)((uint)((char)(pv.BoxedValue))));
                    }
                    break;
                // Signed bytes sign-extend into wider signed targets: sbyte -1 becomes I2 -1, I4
                // -1 and I8 -1, while U1 and U2 receive the wrapped bit patterns 255 and 65535.
                case (PrimitiveType.I1):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)((uint)(((sbyte)(pv.BoxedValue)))));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((sbyte)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            sbyte svalueI = (sbyte)(pv.BoxedValue);
                            // new IntPtr(int) sign-extends the value, so sbyte -1 produces a
                            // pointer whose every bit is set in either process bitness.
                            return new PrimitiveValue(new System.IntPtr(svalueI));
                        case (PrimitiveType.U):
                            sbyte svalueF = (sbyte)(pv.BoxedValue);
                            // UIntPtr has constructors only for uint, ulong and void*, so the
                            // signed value goes through a void* cast, which reinterprets its bits
                            // as an address instead of checking its range.
                            return new PrimitiveValue(new System.UIntPtr((void*)svalueF));
                    }
                    break;
                // Unsigned bytes zero-extend, so 200 stays 200 in every integer target except I1,
                // where the cast wraps it to -56.
                case (PrimitiveType.U1):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((byte)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            byte uvalueI = (byte)(pv.BoxedValue);
                            // The byte is widened to uint, which binds to the IntPtr(long)
                            // overload, so the pointer receives the non-negative value; a byte of
                            // 255 gives a pointer value of 255.
                            return new PrimitiveValue(new System.IntPtr((uint)uvalueI));
                        case (PrimitiveType.U):
                            byte uvalueF = (byte)(pv.BoxedValue);
                            return new PrimitiveValue(new System.UIntPtr((uint)uvalueF));
                    }
                    break;
                // Shorts sign-extend like sbyte: I2 -2 becomes I4 -2 and U2 65534, while narrowing
                // to I1 keeps only the low byte, so 300 becomes 44.
                case (PrimitiveType.I2):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)((uint)(((short)(pv.BoxedValue)))));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((short)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            short svalueI = (short)(pv.BoxedValue);
                            // new IntPtr(int) sign-extends, so I2 -2 keeps its value as a
                            // pointer-sized integer.
                            return new PrimitiveValue(new System.IntPtr(svalueI));
                        case (PrimitiveType.U):
                            short svalueF = (short)(pv.BoxedValue);
                            return new PrimitiveValue(new System.UIntPtr((void*)svalueF));
                    }
                    break;
                case (PrimitiveType.U2):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((ushort)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            ushort uvalueI = (ushort)(pv.BoxedValue);
                            // As with U1, the value is widened to uint so the pointer holds the
                            // same non-negative number.
                            return new PrimitiveValue(new System.IntPtr((uint)uvalueI));
                        case (PrimitiveType.U):
                            ushort uvalueF = (ushort)(pv.BoxedValue);
                            return new PrimitiveValue(new System.UIntPtr((uint)uvalueF));
                    }
                    break;
                // Narrowing from int keeps only the low-order bits: 70000 to U2 gives 4464 (70000
                // - 65536), and -1 to U4 gives 4294967295. Widening to I8 sign-extends, so -1
                // stays -1.
                case (PrimitiveType.I4):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)((uint)(((int)(pv.BoxedValue)))));
                        case (PrimitiveType.R4):
                            // Conversion to float can round for large magnitudes, because float
                            // holds 24 significant bits: 16777217 becomes 16777216.0f.
                            return new PrimitiveValue((float)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((int)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            int svalueI = (int)(pv.BoxedValue);
                            // new IntPtr(int) sign-extends in a 64-bit process, so -1 stays -1 as
                            // a pointer-sized integer.
                            return new PrimitiveValue(new System.IntPtr(svalueI));
                        case (PrimitiveType.U):
                            int svalueF = (int)(pv.BoxedValue);
                            return new PrimitiveValue(new System.UIntPtr((void*)svalueF));
                    }
                    break;
                // U4 and I4 share the same 32 bits and differ only in how they read them, so U4
                // 4294967295 becomes I4 -1, while widening to U8 zero-extends it to 4294967295.
                case (PrimitiveType.U4):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)((int)(((uint)(pv.BoxedValue)))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((uint)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            uint uvalueI = (uint)(pv.BoxedValue);
                            // The uint binds to the IntPtr(long) overload and is zero-extended
                            // first; in a 32-bit process that constructor throws OverflowException
                            // for values above int.MaxValue, such as 3000000000.
                            return new PrimitiveValue(new System.IntPtr(uvalueI));
                        case (PrimitiveType.U):
                            uint uvalueF = (uint)(pv.BoxedValue);
                            // The uint constructor of UIntPtr accepts every uint value in either
                            // bitness, so this branch cannot overflow.
                            return new PrimitiveValue(new System.UIntPtr(uvalueF));
                    }
                    break;
                // Narrowing from long keeps the low-order bits: 0x100000005 to I4 gives 5, and -1
                // to U4 gives 4294967295. Conversions to R8 round when the magnitude passes 2 to
                // the 53rd power.
                case (PrimitiveType.I8):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)(((long)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            long fvalueI = (long)(pv.BoxedValue);
                            // The long is cast through void* rather than passed to new
                            // IntPtr(long), whose range check in a 32-bit process throws
                            // OverflowException for values outside the int range.
                            return new PrimitiveValue(new System.IntPtr((void*)fvalueI));
                        case (PrimitiveType.U):
                            long fvalueF = (long)(pv.BoxedValue);
                            return new PrimitiveValue(new System.UIntPtr((void*)fvalueF));
                    }
                    break;
                // ulong narrowing and sign changes keep only the bit pattern, so
                // 18446744073709551615 becomes I8 -1 and I4 -1, and 4294967296 becomes U4 0.
                case (PrimitiveType.U8):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.R8):
                            // Large ulong values round to the nearest double, so
                            // 18446744073709551615 becomes 1.8446744073709552E+19.
                            return new PrimitiveValue((double)(((ulong)(pv.BoxedValue))));
                        case (PrimitiveType.I):
                            ulong ufvalueI = (ulong)(pv.BoxedValue);
                            // As with I8, the value goes through void* so no constructor range
                            // check is applied to it.
                            return new PrimitiveValue(new System.IntPtr((void*)ufvalueI));
                        case (PrimitiveType.U):
                            ulong ufvalueF = (ulong)(pv.BoxedValue);
                            return new PrimitiveValue(new System.UIntPtr((void*)ufvalueF));
                    }
                    break;
                // Float sources truncate toward zero: 2.9f gives 2 and -2.9f gives -2. Char is
                // reached by way of ushort, so 65.0f becomes 'A'.
                case (PrimitiveType.R4):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)((ushort)(float)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)((float)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)((float)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)((float)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)((float)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)((float)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)((float)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)((float)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)((float)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)((float)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            // Widening R4 to R8 is exact, since every float value is representable
                            // as a double.
                            return new PrimitiveValue((double)((float)(pv.BoxedValue)));
                        case (PrimitiveType.I):
                            // Pointer targets go through long or ulong before the explicit IntPtr
                            // or UIntPtr conversion, so 7.5f gives 7; in a 32-bit process that
                            // conversion throws OverflowException when the truncated value does
                            // not fit four bytes.
                            return new PrimitiveValue((System.IntPtr)((long)((float)(pv.BoxedValue))));
                        case (PrimitiveType.U):
                            return new PrimitiveValue((System.UIntPtr)((ulong)((float)(pv.BoxedValue))));
                    }
                    break;
                // R8 follows the same truncation rules as R4; R8 to R4 rounds to the nearest
                // float, so 0.1 becomes about 0.100000001490116, and magnitudes beyond float range
                // become infinity.
                case (PrimitiveType.R8):
                    switch (pt)
                    {
                        case (PrimitiveType.Char):
                            return new PrimitiveValue((char)((ushort)(double)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue((sbyte)((double)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue((byte)((double)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue((short)((double)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue((ushort)((double)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue((int)((double)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue((uint)((double)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue((long)((double)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue((ulong)((double)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue((float)((double)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue((double)((double)(pv.BoxedValue)));
                        case (PrimitiveType.I):
                            // As for R4, the double is truncated to long or ulong before being
                            // wrapped, and the same 32-bit OverflowException applies.
                            return new PrimitiveValue((System.IntPtr)((long)((double)(pv.BoxedValue))));
                        case (PrimitiveType.U):
                            return new PrimitiveValue((System.UIntPtr)((ulong)((double)(pv.BoxedValue))));
                    }
                    break;
                // Bool sources returned earlier and I/U sources were resolved, so a source type
                // reaching this default, such as Invalid, throws ArgumentException.
                default:
                    throw new System.ArgumentException("Operation not valid for type passed in");
            }

            // Should never reach this point
            throw AssertAndThrow("Bug in PrimitiveImpl.ConvertUnsafe() converting from " + pv.PrimType.ToString() + " to " + pt.ToString());
        }

        // Given a primitive value that is actually a System.Enum, returns the "real" underlying value of the enum
        internal static object GetUnderlyingValueOfEnum(this object value)
        {
            // value must be a boxed enum: Enum.GetUnderlyingType throws ArgumentException for any
            // other type, and a null value throws NullReferenceException at GetType. Each case
            // unboxes the enum straight to its underlying type, which the CLR permits, so a boxed
            // enum based on int comes back as a boxed int holding the same number. Because the
            // method is an extension on object, it is callable as
            // value.GetUnderlyingValueOfEnum().
            switch (GetPrimitiveTypeFromSystemType(System.Enum.GetUnderlyingType(value.GetType())))
            {
                case (PrimitiveType.Bool):
                    return (bool)value;
                case (PrimitiveType.Char):
                    return (char)value;
                case (PrimitiveType.I1):
                    return (sbyte)value;
                case (PrimitiveType.U1):
                    return (byte)value;
                case (PrimitiveType.I2):
                    return (short)value;
                case (PrimitiveType.U2):
                    return (ushort)value;
                case (PrimitiveType.I4):
                    return (int)value;
                case (PrimitiveType.U4):
                    return (uint)value;
                case (PrimitiveType.I8):
                    return (long)value;
                case (PrimitiveType.U8):
                    return (ulong)value;
                case (PrimitiveType.R4):
                    return (float)value;
                case (PrimitiveType.R8):
                    return (double)value;
            }

            throw new System.ArgumentException("Operation not valid for type passed in");
        }

        /// <summary>
        /// Mirrors ConvertUnsafe but routes each conversion through System.Convert, which throws
        /// OverflowException when the value does not fit the target instead of wrapping: I4 300 to
        /// U1 throws, where ConvertUnsafe gives 44. Floats round to the nearest integer with ties
        /// going to the even neighbour rather than truncating, so 2.5 gives 2 and 3.7 gives 4.
        /// BitShiftLeft, BitShiftRight and IsEqualToInteger call it for shift counts and comparison
        /// values.
        /// </summary>
        internal static PrimitiveValue ConvertSafe(PrimitiveValue pv, PrimitiveType pt)
        {
            // If the primitive types are identical, no conversion is needed.
            if (pv.PrimType == pt)
                return pv;

            // Resolve the IntPtr to the appropriate mscorlib type for conversion--turns
            //  IntPtr values to Int32 or Int64 as appropriate for the host architecture
            pv = ResolveIntPtr(pv);

            // Test out every possibility of the current primitive value being the "from" type
            // Since this is ConvertSafe, we'll be using the Convert class to perform our conversions
            switch (pv.PrimType)
            {
                // Bool converts to 1 or 0 for numeric targets. System.Convert does not support
                // bool to char, so Convert.ToChar throws InvalidCastException and Bool to Char
                // fails here, although ConvertUnsafe produces 1 or 0 for it.
                case (PrimitiveType.Bool):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((bool)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((bool)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((bool)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((bool)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((bool)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((bool)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((bool)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((bool)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((bool)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((bool)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((bool)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((bool)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional boolean->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((bool)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((bool)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((bool)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((bool)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                case (PrimitiveType.Char):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((char)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((char)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((char)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((char)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((char)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((char)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((char)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((char)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((char)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((char)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((char)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((char)(pv.BoxedValue)));
                        default:
                            // Pointer targets resolve the same way as in the Bool branch; a char
                            // value always fits, so these branches cannot overflow.
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional char->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((char)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((char)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((char)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((char)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // Negative sbytes cannot reach unsigned targets here: -1 to U1, U2, U4, U8 or Char
                // throws OverflowException, in contrast to the wrapped values ConvertUnsafe
                // produces for the same input.
                case (PrimitiveType.I1):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            // Bool is true for any nonzero value, so -1 gives true.
                            return new PrimitiveValue(System.Convert.ToBoolean((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((sbyte)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((sbyte)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional sbyte->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((sbyte)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((sbyte)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    // sbyte -1 to U throws OverflowException inside
                                    // Convert.ToUInt32, before any UIntPtr is built.
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((sbyte)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((sbyte)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // Every byte fits every integer target except I1, where values above 127 throw
                // OverflowException; for example 128 to I1 fails while 127 succeeds.
                case (PrimitiveType.U1):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((byte)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((byte)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((byte)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((byte)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((byte)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((byte)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((byte)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((byte)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((byte)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((byte)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((byte)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((byte)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional byte->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((byte)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((byte)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((byte)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((byte)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // Range checks follow the target: I2 -129 to I1 throws while -128 succeeds, and
                // any negative short to an unsigned type or Char throws.
                case (PrimitiveType.I2):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((short)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((short)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((short)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((short)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((short)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((short)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((short)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((short)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((short)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((short)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((short)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((short)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional short->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((short)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((short)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((short)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((short)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // U2 65535 to I2 throws OverflowException, while it succeeds to Char because char
                // covers 0 to 65535.
                case (PrimitiveType.U2):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((ushort)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((ushort)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional ushort->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((ushort)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((ushort)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((ushort)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((ushort)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // I4 70000 to I2 or U2 throws, I4 -1 to U4, U8 or Char throws, and Bool is true
                // for any nonzero value.
                case (PrimitiveType.I4):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((int)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((int)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((int)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((int)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((int)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((int)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((int)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((int)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((int)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((int)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((int)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((int)(pv.BoxedValue)));
                        default:
                            // Both signed pointer branches accept every int; the unsigned ones
                            // throw OverflowException for a negative int, so -1 to U fails.
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional int->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((int)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((int)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((int)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((int)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                case (PrimitiveType.U4):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((uint)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((uint)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((uint)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((uint)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((uint)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((uint)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((uint)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((uint)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((uint)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((uint)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((uint)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((uint)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional uint->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((uint)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((uint)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((uint)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((uint)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                case (PrimitiveType.I8):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((long)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((long)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((long)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((long)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((long)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((long)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((long)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((long)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((long)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((long)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((long)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((long)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional long->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((long)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((long)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((long)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((long)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // U8 values above long.MaxValue throw OverflowException for I8, and R4 or R8
                // targets round to the nearest representable value without any range error.
                case (PrimitiveType.U8):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((ulong)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((ulong)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional ulong->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((ulong)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((ulong)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((ulong)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((ulong)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // Float to integer targets round to nearest with ties to even and throw
                // OverflowException when the rounded value lies outside the target range, so
                // 255.4f to U1 gives 255 and 255.6f throws; NaN to any integer throws too. Float
                // to Char throws InvalidCastException, and Bool is true for any nonzero value, NaN
                // included.
                case (PrimitiveType.R4):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((float)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((float)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((float)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((float)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((float)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((float)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((float)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((float)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((float)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((float)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((float)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((float)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional float->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((float)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((float)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((float)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((float)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                // R8 follows the R4 rules: 2.5 to I4 gives 2, 3.5 gives 4 and -0.5 gives 0. R8 to
                // R4 has no range check, so 1e300 becomes infinity rather than throwing.
                case (PrimitiveType.R8):
                    switch (pt)
                    {
                        case (PrimitiveType.Bool):
                            return new PrimitiveValue(System.Convert.ToBoolean((double)(pv.BoxedValue)));
                        case (PrimitiveType.Char):
                            return new PrimitiveValue(System.Convert.ToChar((double)(pv.BoxedValue)));
                        case (PrimitiveType.I1):
                            return new PrimitiveValue(System.Convert.ToSByte((double)(pv.BoxedValue)));
                        case (PrimitiveType.U1):
                            return new PrimitiveValue(System.Convert.ToByte((double)(pv.BoxedValue)));
                        case (PrimitiveType.I2):
                            return new PrimitiveValue(System.Convert.ToInt16((double)(pv.BoxedValue)));
                        case (PrimitiveType.U2):
                            return new PrimitiveValue(System.Convert.ToUInt16((double)(pv.BoxedValue)));
                        case (PrimitiveType.I4):
                            return new PrimitiveValue(System.Convert.ToInt32((double)(pv.BoxedValue)));
                        case (PrimitiveType.U4):
                            return new PrimitiveValue(System.Convert.ToUInt32((double)(pv.BoxedValue)));
                        case (PrimitiveType.I8):
                            return new PrimitiveValue(System.Convert.ToInt64((double)(pv.BoxedValue)));
                        case (PrimitiveType.U8):
                            return new PrimitiveValue(System.Convert.ToUInt64((double)(pv.BoxedValue)));
                        case (PrimitiveType.R4):
                            return new PrimitiveValue(System.Convert.ToSingle((double)(pv.BoxedValue)));
                        case (PrimitiveType.R8):
                            return new PrimitiveValue(System.Convert.ToDouble((double)(pv.BoxedValue)));
                        default:
                            switch (ResolveIntPtrType(pt))
                            {
                                // Note that conventional double->IntPtr is unsafe
                                case (PrimitiveType.I4):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt32((double)(pv.BoxedValue))));
                                case (PrimitiveType.I8):
                                    return new PrimitiveValue(new IntPtr(System.Convert.ToInt64((double)(pv.BoxedValue))));
                                case (PrimitiveType.U4):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt32((double)(pv.BoxedValue))));
                                case (PrimitiveType.U8):
                                    return new PrimitiveValue(new UIntPtr(System.Convert.ToUInt64((double)(pv.BoxedValue))));
                            }
                            break;
                    }
                    break;
                default:
                    throw new System.ArgumentException("Operation not valid for type passed in");
            }

            // Should never reach this point
            throw AssertAndThrow("Bug in PrimitiveImpl.ConvertSafe()");
        }

        /// <summary>
        /// Returns the PrimitiveType for a given CIL type name
        /// </summary>
        internal static PrimitiveType GetPrimitiveTypeFromSystemType(string typeName, bool throwIfNotValid)
        {
            // A null name skips the lookup and is handled like an unknown one. Matching is exact
            // and case-sensitive on full names, so "System.Int32" maps to I4 while "Int32" and
            // "int" do not.
            if (typeName != null)
            {
                switch (typeName)
                {
                    case "System.Boolean":
                        return PrimitiveType.Bool;
                    case "System.Char":
                        return PrimitiveType.Char;
                    case "System.SByte":
                        return PrimitiveType.I1;
                    case "System.Byte":
                        return PrimitiveType.U1;
                    case "System.Int16":
                        return PrimitiveType.I2;
                    case "System.UInt16":
                        return PrimitiveType.U2;
                    case "System.Int32":
                        return PrimitiveType.I4;
                    case "System.UInt32":
                        return PrimitiveType.U4;
                    case "System.Int64":
                        return PrimitiveType.I8;
                    case "System.UInt64":
                        return PrimitiveType.U8;
                    case "System.Single":
                        return PrimitiveType.R4;
                    case "System.Double":
                        return PrimitiveType.R8;
                    case "System.IntPtr":
                        return PrimitiveType.I;
                    case "System.UIntPtr":
                        return PrimitiveType.U;
                }
            }

            // Unknown names either throw InvalidOperationException through AssertAndThrow or
            // return Invalid, as throwIfNotValid decides; the System.Type overload passes true and
            // the lookup behind GetPrimitiveTypeFromTypeX passes false.
            if (throwIfNotValid)
                throw AssertAndThrow("typeName must represent a valid primitive type");

            return PrimitiveType.Invalid;
        }

        internal static PrimitiveValue GetDefaultValue(this PrimitiveType pt)
        {
            // Returns a boxed zero of the CLR type that matches pt, so the result has the same
            // width as values of that type; as an extension method it is callable as
            // PrimitiveType.I4.GetDefaultValue().
            switch (pt)
            {
                case (PrimitiveType.Bool):
                    return new PrimitiveValue(false);
                case (PrimitiveType.Char):
                    return new PrimitiveValue((char)0);
                case (PrimitiveType.I1):
                    return new PrimitiveValue((sbyte)0);
                case (PrimitiveType.U1):
                    return new PrimitiveValue((byte)0);
                case (PrimitiveType.I2):
                    return new PrimitiveValue((short)0);
                case (PrimitiveType.U2):
                    return new PrimitiveValue((ushort)0);
                case (PrimitiveType.I4):
                    return new PrimitiveValue((int)0);
                case (PrimitiveType.U4):
                    return new PrimitiveValue((uint)0);
                case (PrimitiveType.I8):
                    return new PrimitiveValue((long)0);
                case (PrimitiveType.U8):
                    return new PrimitiveValue((ulong)0);
                case (PrimitiveType.R4):
                    return new PrimitiveValue((float)0);
                case (PrimitiveType.R8):
                    return new PrimitiveValue((double)0);
                case (PrimitiveType.I):
                    return new PrimitiveValue(System.IntPtr.Zero);
                case (PrimitiveType.U):
                    return new PrimitiveValue(System.UIntPtr.Zero);
            }

            // Invalid, and any value outside the enum, throws ArgumentException.
            throw new System.ArgumentException("Operation not valid for type passed in");
        }

        // Performs the actions of adding two PrimitiveValues, given flags passed in
        internal static PrimitiveValue Add(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            // When DebugOptions.OutputArithmetic is set, the operands are logged before
            // SetupBinaryOperation converts them, so the log shows the original types next to the
            // values.
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREADD {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // After this call both operands hold the same arithmetic type and resultant names it:
            // with default flags I2 7 and I8 5 both become I8, while with Unsigned set an I4 -1
            // becomes U4 4294967295.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            PrimitiveValue ret;

            // Without OverflowCheck the integer sums wrap: I4 2147483647 + 1 gives -2147483648 and
            // U4 4294967295 + 1 gives 0.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 + pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 + pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 + pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 + pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble + pv2.ValueAsDouble);
                        break;
                    // SetupBinaryOperation only yields I4, U4, I8, U8 or R8, so this throw is
                    // reached only if that set changes.
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                // With OverflowCheck the same sums run in a checked context and throw
                // OverflowException instead of wrapping; the R8 case matches the unchecked branch
                // because floating-point addition goes to infinity rather than throwing.
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt32 + pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)checked(pv1.ValueAsUInt32 + pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt64 + pv2.ValueAsInt64));
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)checked(pv1.ValueAsUInt64 + pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble + pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            // The result is logged after the operation when arithmetic tracing is on; a thrown
            // OverflowException skips this line.
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTADD {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of subtracting two PrimitiveValues, given flags passed in
        internal static PrimitiveValue Subtract(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            // Logged before setup so the trace keeps the caller's operand types, as in Add.
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PRESUB {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Operands widen exactly as in Add; with Unsigned, 3 - 5 on U4 wraps to 4294967294
            // unless OverflowCheck is set.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            PrimitiveValue ret;

            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 - pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 - pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 - pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 - pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble - pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                // Checked subtraction throws OverflowException on overflow: I4 -2147483648 - 1
                // throws, and so does U4 0 - 1, since an unsigned result cannot go below zero.
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt32 - pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)checked(pv1.ValueAsUInt32 - pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt64 - pv2.ValueAsInt64));
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)checked(pv1.ValueAsUInt64 - pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble - pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTSUB {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of multiplying two PrimitiveValues, given flags passed in
        internal static PrimitiveValue Multiply(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREMUL {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // After setup both operands share one type, so an I4 times an I8 is computed as a
            // 64-bit product.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            PrimitiveValue ret;

            // Unchecked products keep only the low bits of the true product: I4 65536 * 65536
            // gives 0, because the exact result 4294967296 needs 33 bits.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 * pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 * pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 * pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 * pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble * pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                // Checked products throw OverflowException when the true product does not fit, so
                // I4 65536 * 65536 throws here instead of giving 0.
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt32 * pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)checked(pv1.ValueAsUInt32 * pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt64 * pv2.ValueAsInt64));
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)checked(pv1.ValueAsUInt64 * pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble * pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTMUL {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of dividing two PrimitiveValues, given flags passed in
        internal static PrimitiveValue Divide(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREDIV {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Division uses the same setup, so signedness is chosen by the Unsigned flag rather
            // than by the operands: I4 -8 divided by 2 under Unsigned is computed as 4294967288 /
            // 2.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            PrimitiveValue ret;

            // Integer division truncates toward zero, so I4 -7 / 2 gives -3, and a zero divisor
            // throws DivideByZeroException in both branches, while R8 division by zero yields
            // infinity or NaN.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 / pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 / pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 / pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 / pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble / pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                // Only the signed cases are wrapped in checked, since an unsigned quotient can
                // never exceed its dividend.
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt32 / pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 / pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt64 / pv2.ValueAsInt64));
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 / pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble / pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTDIV {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of modulus on two PrimitiveValues, given flags passed in
        internal static PrimitiveValue Modulus(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREMOD {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Operands are aligned as in Divide, so the remainder is taken at the common width.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            PrimitiveValue ret;

            // The integer remainder takes the sign of the dividend: I4 -7 % 3 gives -1 and 7 % -3
            // gives 1, and a zero divisor throws DivideByZeroException. R8 uses the C#
            // floating-point remainder, so 5.5 % 2 gives 1.5 and any value % 0.0 gives NaN.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 % pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 % pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 % pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 % pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble % pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                // As in Divide, only the signed cases use checked; an unsigned remainder is always
                // smaller than its divisor.
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt32 % pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 % pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(checked(pv1.ValueAsInt64 % pv2.ValueAsInt64));
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 % pv2.ValueAsUInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(pv1.ValueAsDouble % pv2.ValueAsDouble);
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTMOD {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of exclusive-or on two PrimitiveValues, given flags passed in
        internal static PrimitiveValue BitXor(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREBXOR {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // XOR is defined only for integers, so R8 operands reach the default and throw
            // InvalidOperationException; the checked branch below computes the same values because
            // XOR cannot overflow.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            PrimitiveValue ret;

            // Operands are sign-extended during widening: I4 -1 ^ I8 0 gives I8 -1, and I4 0x0F ^
            // 0xFF gives 0xF0.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 ^ pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 ^ pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 ^ pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 ^ pv2.ValueAsUInt64));
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 ^ pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 ^ pv2.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 ^ pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 ^ pv2.ValueAsUInt64));
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTBXOR {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of determining the equality of two PrimitiveValues, given flags passed in
        internal static bool IsEqual(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREISEQ {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Comparisons share the arithmetic setup, so under default flags an I1 -1 equals an I4
            // -1, and with Unsigned set both sides become U4 4294967295 before comparing.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            bool ret;

            // Only the unchecked form exists; passing OverflowCheck to any comparison throws
            // InvalidOperationException from the else branch.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = (pv1.ValueAsInt32 == pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = (pv1.ValueAsUInt32 == pv2.ValueAsUInt32);
                        break;
                    case (PrimitiveType.I8):
                        ret = (pv1.ValueAsInt64 == pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = (pv1.ValueAsUInt64 == pv2.ValueAsUInt64);
                        break;
                    case (PrimitiveType.R8):
                        ret = (pv1.ValueAsDouble == pv2.ValueAsDouble);
                        // The Unsigned flag also sets the unordered rule for floats: when either
                        // side is NaN the result becomes true instead of the IEEE false, so NaN ==
                        // 1.0 is false by default but true with Unsigned set.
                        if ((flags & ArithmeticFlags.Unsigned) != 0)
                            if (Double.IsNaN(pv1.ValueAsDouble) || Double.IsNaN(pv2.ValueAsDouble))
                                ret = true;
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                throw AssertAndThrow("Overflow check doesn't make sense for boolean or unary operations");
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTISEQ {0}", ret);

            return ret;
        }

        // Performs the actions of determining (pv1 > pv2) for the two given PrimitiveValues, given flags passed in
        internal static bool IsGreaterThan(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREISGT {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Setup is the same as in IsEqual, so the Unsigned flag alone decides whether integers
            // compare as signed or unsigned.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            bool ret;

            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    // Signed I4 comparison gives false for -1 > 1; with Unsigned the same bits
                    // become U4 4294967295 > 1, which is true.
                    case (PrimitiveType.I4):
                        ret = (pv1.ValueAsInt32 > pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = (pv1.ValueAsUInt32 > pv2.ValueAsUInt32);
                        break;
                    case (PrimitiveType.I8):
                        ret = (pv1.ValueAsInt64 > pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = (pv1.ValueAsUInt64 > pv2.ValueAsUInt64);
                        break;
                    case (PrimitiveType.R8):
                        ret = (pv1.ValueAsDouble > pv2.ValueAsDouble);
                        // With Unsigned, a NaN operand makes the result true, so 1.0 > NaN yields
                        // true, as in the unordered CIL instruction cgt.un.
                        if ((flags & ArithmeticFlags.Unsigned) != 0)
                            if (Double.IsNaN(pv1.ValueAsDouble) || Double.IsNaN(pv2.ValueAsDouble))
                                ret = true;
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                throw AssertAndThrow("Overflow check doesn't make sense for boolean or unary operations");
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTISGT {0}", ret);

            return ret;
        }

        // Performs the actions of determining (pv1 >= pv2) for the two given PrimitiveValues, given flags passed in
        internal static bool IsGreaterThanOrEqual(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREISGE {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Operand setup matches IsGreaterThan.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            bool ret;

            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = (pv1.ValueAsInt32 >= pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = (pv1.ValueAsUInt32 >= pv2.ValueAsUInt32);
                        break;
                    case (PrimitiveType.I8):
                        ret = (pv1.ValueAsInt64 >= pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = (pv1.ValueAsUInt64 >= pv2.ValueAsUInt64);
                        break;
                    case (PrimitiveType.R8):
                        ret = (pv1.ValueAsDouble >= pv2.ValueAsDouble);
                        // NaN on either side makes the result true under Unsigned, as in bge.un;
                        // without it NaN >= NaN is false.
                        if ((flags & ArithmeticFlags.Unsigned) != 0)
                            if (Double.IsNaN(pv1.ValueAsDouble) || Double.IsNaN(pv2.ValueAsDouble))
                                ret = true;
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                throw AssertAndThrow("Overflow check doesn't make sense for boolean or unary operations");
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTISGE {0}", ret);

            return ret;
        }

        // Performs the actions of determining (pv1 < pv2) for the two given PrimitiveValues, given flags passed in
        internal static bool IsLessThan(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREISLT {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Operand setup matches IsGreaterThan.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            bool ret;

            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        // With Unsigned, I4 -1 < 0 becomes 4294967295 < 0 and is false, while the
                        // signed comparison is true.
                        ret = (pv1.ValueAsInt32 < pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = (pv1.ValueAsUInt32 < pv2.ValueAsUInt32);
                        break;
                    case (PrimitiveType.I8):
                        ret = (pv1.ValueAsInt64 < pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = (pv1.ValueAsUInt64 < pv2.ValueAsUInt64);
                        break;
                    case (PrimitiveType.R8):
                        ret = (pv1.ValueAsDouble < pv2.ValueAsDouble);
                        // Under Unsigned any NaN operand makes this true, as with clt.un; without
                        // it every comparison with NaN is false.
                        if ((flags & ArithmeticFlags.Unsigned) != 0)
                            if (Double.IsNaN(pv1.ValueAsDouble) || Double.IsNaN(pv2.ValueAsDouble))
                                ret = true;
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                throw AssertAndThrow("Overflow check doesn't make sense for boolean or unary operations");
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTISLT {0}", ret);

            return ret;
        }

        // Performs the actions of determining (pv1 <= pv2) for the two given PrimitiveValues, given flags passed in
        internal static bool IsLessThanOrEqual(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREISLE {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Operand setup matches IsGreaterThan.
            PrimitiveType resultant = SetupBinaryOperation(ref pv1, ref pv2, flags);

            bool ret;

            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = (pv1.ValueAsInt32 <= pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = (pv1.ValueAsUInt32 <= pv2.ValueAsUInt32);
                        break;
                    case (PrimitiveType.I8):
                        ret = (pv1.ValueAsInt64 <= pv2.ValueAsInt64);
                        break;
                    case (PrimitiveType.U8):
                        ret = (pv1.ValueAsUInt64 <= pv2.ValueAsUInt64);
                        break;
                    case (PrimitiveType.R8):
                        ret = (pv1.ValueAsDouble <= pv2.ValueAsDouble);
                        // The same unordered rule applies: Unsigned turns any comparison involving
                        // NaN true, as in ble.un.
                        if ((flags & ArithmeticFlags.Unsigned) != 0)
                            if (Double.IsNaN(pv1.ValueAsDouble) || Double.IsNaN(pv2.ValueAsDouble))
                                ret = true;
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                throw AssertAndThrow("Overflow check doesn't make sense for boolean or unary operations");
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTISLE {0}", ret);

            return ret;
        }

        // Performs the actions of unary negation on a given PrimitiveValue, given flags passed in
        internal static PrimitiveValue Negate(PrimitiveValue pv, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PRENEG {0} ({1}) flags = {2}", pv.AsDebugString(), pv.PrimType, flags);

            // SetupUnaryOperation maps the operand to I4, I8 or R8 under default flags; with
            // Unsigned set it becomes U4 or U8, which have no case here and throw
            // InvalidOperationException.
            PrimitiveType resultant = SetupUnaryOperation(ref pv, flags);

            PrimitiveValue ret;

            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    // Negation wraps at the minimum: I4 -2147483648 negates to itself, since no
                    // checked context is used. Small types widen first, so U1 200 becomes I4 -200.
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(-(pv.ValueAsInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(-(pv.ValueAsInt64));
                        break;
                    case (PrimitiveType.R8):
                        ret = new PrimitiveValue(-(pv.ValueAsDouble));
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                // OverflowCheck is rejected for negation with InvalidOperationException.
                throw AssertAndThrow("Overflow check doesn't make sense for boolean or unary operations");
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTNEG {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of bitwise negation on a given PrimitiveValue, given flags passed in
        internal static PrimitiveValue BitNot(PrimitiveValue pv, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PRENOT {0} ({1}) flags = {2}", pv.AsDebugString(), pv.PrimType, flags);

            // Small types widen before the complement, so U1 0 becomes I4 0 and the result is I4
            // -1, not 255; with Unsigned set the result is U4 4294967295.
            PrimitiveType resultant = SetupUnaryOperation(ref pv, flags);

            PrimitiveValue ret;

            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(~(pv.ValueAsInt32));
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)~(pv.ValueAsUInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(~(pv.ValueAsInt64));
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)~(pv.ValueAsUInt64));
                        break;
                    // R8 has no bitwise complement and throws InvalidOperationException here.
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                throw AssertAndThrow("Overflow check doesn't make sense for boolean or unary operations");
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTNOT {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of bit shift to the left on a given PrimitiveValue, given flags passed in
        internal static PrimitiveValue BitShiftLeft(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREBSL {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // Only the shifted value decides the result type; the count does not widen it, so an
            // I4 shifted by an I8 count stays I4.
            PrimitiveType resultant = SetupUnaryOperation(ref pv1, flags);
            // The count is range-checked into an int, so a count outside int range throws
            // OverflowException, and a float count is rounded to nearest with ties to even, so 1.5
            // gives 2.
            pv2 = ConvertSafe(pv2, PrimitiveType.I4);

            PrimitiveValue ret;

            // C# masks the count to the operand width, using the low five bits for I4/U4 and the
            // low six for I8/U8: I4 1 << 33 gives 2, while I8 1 << 33 gives 8589934592.
            // Shifted-out bits are dropped, and the two branches are identical, so OverflowCheck
            // has no effect on shifts.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 << pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 << pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 << pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 << pv2.ValueAsInt32));
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 << pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 << pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 << pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 << pv2.ValueAsInt32));
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTBSL {0}", ret.AsDebugString());

            return ret;
        }

        // Performs the actions of bit shift to the right on a given PrimitiveValue, given flags passed in
        internal static PrimitiveValue BitShiftRight(PrimitiveValue pv1, PrimitiveValue pv2, ArithmeticFlags flags)
        {
            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : PREBSR {0} {1} {2} ({3}, {4}) flags = {5}", pv1.AsDebugString(), TypeString.Concat, pv2.AsDebugString(), pv1.PrimType, pv2.PrimType, flags);

            // I4 and I8 shift arithmetically, copying the sign bit, while U4 and U8 shift in
            // zeros: I4 -8 >> 1 gives -4, but with Unsigned the same bits, U4 4294967288 >> 1,
            // give 2147483644.
            PrimitiveType resultant = SetupUnaryOperation(ref pv1, flags);
            // The count is converted as in BitShiftLeft and masked the same way, so an I4 shifted
            // right by 32 comes back unchanged.
            pv2 = ConvertSafe(pv2, PrimitiveType.I4);

            PrimitiveValue ret;

            // As with left shifts, both branches compute the same values, so OverflowCheck changes
            // nothing here.
            if ((flags & ArithmeticFlags.OverflowCheck) == 0)
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 >> pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 >> pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 >> pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 >> pv2.ValueAsInt32));
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }
            else
            {
                switch (resultant)
                {
                    case (PrimitiveType.I4):
                        ret = new PrimitiveValue(pv1.ValueAsInt32 >> pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U4):
                        ret = new PrimitiveValue((uint)(pv1.ValueAsUInt32 >> pv2.ValueAsInt32));
                        break;
                    case (PrimitiveType.I8):
                        ret = new PrimitiveValue(pv1.ValueAsInt64 >> pv2.ValueAsInt32);
                        break;
                    case (PrimitiveType.U8):
                        ret = new PrimitiveValue((ulong)(pv1.ValueAsUInt64 >> pv2.ValueAsInt32));
                        break;
                    default:
                        throw AssertAndThrow("Bad arithmetic type");
                }
            }

            if (DebugOptions.OutputArithmetic)
                Log.WriteLine("Arithmetic  : POSTBSR {0}", ret.AsDebugString());

            return ret;
        }

        // Given a primitive type determines what the "actual" primitive type would be
        // if type is I or U casts to the appropriately-sized I or U type.
        internal static PrimitiveType ResolveIntPtrType(PrimitiveType pt)
        {
            switch (pt)
            {
                case (PrimitiveType.I):
                    switch (IntPtr.Size)
                    {
                        case (4):
                            return PrimitiveType.I4;
                        case (8):
                            return PrimitiveType.I8;
                        default:
                            return PrimitiveType.Invalid;
                    }
                case (PrimitiveType.U):
                    switch (UIntPtr.Size)
                    {
                        case (4):
                            return PrimitiveType.U4;
                        case (8):
                            return PrimitiveType.U8;
                        default:
                            return PrimitiveType.Invalid;
                    }
                default:
                    return pt;
            }
        }

        // Given a PrimitiveValue that may or may not be of type I or U, resolves it into the appropriate primitive type.
        // From this point on, the type system knows nothing about I or U
        internal static PrimitiveValue ResolveIntPtr(PrimitiveValue value)
        {
            // Unboxes the pointer and rebuilds it as a plain integer of the matching width, so
            // later code can cast BoxedValue to int, long, uint or ulong; values of any other type
            // are returned as the same object.
            switch (value.PrimType)
            {
                case (PrimitiveType.I):
                    IntPtr itype = (IntPtr)(value.BoxedValue);

                    switch (IntPtr.Size)
                    {
                        case (4):
                            return new PrimitiveValue((int)itype.ToInt32());
                        case (8):
                            return new PrimitiveValue((long)itype.ToInt64());
                        default:
                            return null;
                    }

                case (PrimitiveType.U):
                    UIntPtr utype = (UIntPtr)(value.BoxedValue);

                    // The U branch tests IntPtr.Size, which equals UIntPtr.Size within a process,
                    // so U4 or U8 is chosen exactly as ResolveIntPtrType picks it.
                    switch (IntPtr.Size)
                    {
                        case (4):
                            return new PrimitiveValue((uint)utype.ToUInt32());
                        case (8):
                            return new PrimitiveValue((ulong)utype.ToUInt64());
                        default:
                            return null;
                    }
                default:
                    return value;
            }
        }

        /// <summary>
        /// Returns the PrimitiveType for a given CIL type
        /// </summary>
        internal static PrimitiveType GetPrimitiveTypeFromSystemType(System.Type t)
        {
            // Looks up by full name with throwIfNotValid set, so a non-primitive type throws
            // InvalidOperationException rather than returning Invalid, and a null t throws
            // NullReferenceException at FullName.
            return GetPrimitiveTypeFromSystemType(t.FullName, true);
        }

        /// <summary>
        /// Returns the PrimitiveType for a given ILType
        /// </summary>
        internal static PrimitiveType GetPrimitiveTypeFromTypeX(this Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            // Passes GetPrimitiveTypeFromTypeXInternal to GetOrCreateCachedInfo as the method that
            // computes the PrimitiveType for this metadata type.
            return ((Microsoft.VisualStudio.Debugger.Metadata.MemberInfo)type).GetOrCreateCachedInfo<PrimitiveType, Microsoft.VisualStudio.Debugger.Metadata.Type>(GetPrimitiveTypeFromTypeXInternal);
        }

        /// <summary>
        /// Only types for which Utility.IsMscorlib returns true can be primitive; a type named
        /// System.Int32 declared in another assembly maps to Invalid. Unknown names also return
        /// Invalid rather than throwing, because throwIfNotValid is false.
        /// </summary>
        private static PrimitiveType GetPrimitiveTypeFromTypeXInternal(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            if (Utility.IsMscorlib(type))
                return GetPrimitiveTypeFromSystemType(type.FullName, false);
            else
                return PrimitiveType.Invalid;
        }

        /// <summary>
        /// Determines whether primitive type is a floating point
        /// </summary>
        internal static bool IsFloatingPoint(PrimitiveType pt)
        {
            switch (pt)
            {
                case (PrimitiveType.R4):
                case (PrimitiveType.R8):
                    return true;
                default:
                    return false;
            }
        }

        // Resolves the composite type of the arithmetic between two primitive types.
        // Loosely follows ECMA 335 Table 4 but in a simpler fashion: the larger of the two
        //  types wins, and pointer-sized types are resolved to their sized equivalents.
        internal static PrimitiveType GetCompositeType(PrimitiveType pt1, PrimitiveType pt2)
        {
            // Wraps the pair in an array so the one- and two-operand cases share the private
            // overload that SetupOperation also calls.
            return GetCompositeType(new PrimitiveType[] { pt1, pt2 });
        }

        // Same as above, but operates on an array of primitives.
        private static PrimitiveType GetCompositeType(PrimitiveType[] pta)
        {
            // A single operand needs no comparison and is only resolved to its sized form, which
            // is how unary operations obtain their type.
            switch (pta.Length)
            {
                case (1):
                    return PrimitiveImpl.ResolveIntPtrType(pta[0]);
                case (2):
                    PrimitiveType pt1 = pta[0];
                    PrimitiveType pt2 = pta[1];

                    bool is_pt1_floating = PrimitiveImpl.IsFloatingPoint(pt1);
                    bool is_pt2_floating = PrimitiveImpl.IsFloatingPoint(pt2);

                    // Mixing an integer with a float throws InterpreterExecutionException instead
                    // of promoting; after GetArithmeticType this means R8 paired with any integer
                    // type.
                    if (is_pt1_floating != is_pt2_floating)
                    {
                        throw new InterpreterExecutionException("Binary arithmetic operation between integers and floating-point " + "numbers not allowed");
                    }

                    // GetSize throws ArgumentException for Invalid, so an invalid operand fails
                    // here before any comparison.
                    int size_pt1 = PrimitiveImpl.GetSize(pt1);
                    int size_pt2 = PrimitiveImpl.GetSize(pt2);

                    return PrimitiveImpl.ResolveIntPtrType((size_pt1 >= size_pt2) ? pt1 : pt2);
                default:
                    throw AssertAndThrow("Length should be 1 or 2");
            }
        }


        // This function will perform the following action for the arguments operends:
        // 1. Translate their types to the arithmetic type (I4, U4, I8, U8 or R8) corresponding to them
        // 2. Get the composite type of all of them, as described in GetCompositeType
        // 3. Return the result type
        // The operends array is modified in place with the converted values.
        private static PrimitiveType SetupOperation(PrimitiveValue[] operends, bool unsigned)
        {
            // Holds the arithmetic type of each operand, index for index with operends.
            PrimitiveType[] transoperends = new PrimitiveType[operends.Length];
            PrimitiveType resultant;

            for (int x = 0; x < operends.Length; x++)
            {
                // Each operand is mapped on its own first: I1, Bool or Char become I4 (or U4 when
                // unsigned), and R4 becomes R8.
                transoperends[x] = PrimitiveImpl.GetArithmeticType(operends[x].PrimType, unsigned);
            }

            resultant = PrimitiveImpl.GetCompositeType(transoperends);

            // Conversion happens only after the common type is known, so each operand is widened
            // once, directly to the final width. ConvertUnsafe is used, so an I1 -1 under unsigned
            // becomes U4 4294967295 rather than throwing.
            for (int x = 0; x < operends.Length; x++)
                operends[x] = PrimitiveImpl.ConvertUnsafe(operends[x], resultant);

            return resultant;
        }

        // Utility method that tests whether pv's value is the same as an integer/can represent it accurately
        internal static bool IsEqualToInteger(PrimitiveValue pv, int value)
        {
            // The integer is converted to pv's own type first so both sides start at the same
            // width: pv U1 200 against 200 gives true, and R8 3.0 against 3 gives true.
            PrimitiveValue pv_temp = new PrimitiveValue(value);
            // ConvertSafe throws OverflowException when value cannot be represented in pv's type,
            // so -1 tested against a U1 throws instead of returning false; for a Bool pv any
            // nonzero value becomes true.
            pv_temp = ConvertSafe(pv_temp, pv.PrimType);

            return IsEqual(pv, pv_temp, ArithmeticFlags.Signed);
        }


        // Sets up operends for binary operations, as follows:
        // 1. Call SetupOperation to convert types to their appropriate arithmetic types and then get the composite type
        // 2. For each item of the operends, convert it to the appropriate type
        // 3. (Results are returned by reference)
        // 4. Return the composite type
        private static PrimitiveType SetupBinaryOperation(ref PrimitiveValue pv1, ref PrimitiveValue pv2, ArithmeticFlags flags)
        {
            // The Unsigned flag is applied to both operands alike, so one operation never mixes a
            // signed and an unsigned arithmetic type.
            bool unsigned = (flags & ArithmeticFlags.Unsigned) != 0;

            // Setup operends
            PrimitiveValue[] operends = new PrimitiveValue[] { pv1, pv2 };
            // The operands travel in a temporary array because SetupOperation replaces its
            // elements in place.
            PrimitiveType resultant = PrimitiveImpl.SetupOperation(operends, unsigned);

            // Callers such as Add read pv1 and pv2 after this call, so both are replaced with
            // their converted values here.
            pv1 = operends[0];
            pv2 = operends[1];

            return resultant;
        }

        // Sets up operands for unary operations, as follows:
        // 1. Call SetupOperation to convert types to their appropriate arithmetic types and then get the composite type (which amounts to resolving I to I4 or I8)
        // 2. For each item of the operends, convert it to the appropriate type
        // 3. (Results are returned by reference)
        // 4. Return the composite type
        private static PrimitiveType SetupUnaryOperation(ref PrimitiveValue pv, ArithmeticFlags flags)
        {
            // Unsigned selects U4 or U8, so unary operators that only handle signed types, such as
            // Negate, throw when it is set.
            bool unsigned = (flags & ArithmeticFlags.Unsigned) != 0;

            // Setup operends
            PrimitiveValue[] operends = new PrimitiveValue[] { pv };
            // With one operand, GetCompositeType only resolves the type, so the value is converted
            // to its own arithmetic type: U2 5 becomes I4 5 under default flags.
            PrimitiveType resultant = PrimitiveImpl.SetupOperation(operends, unsigned);

            pv = operends[0];

            return resultant;
        }

        // Helper function that determines the "arithmetic type" (one of I4, U4, I8, U8, F) corresponding to the input type
        internal static PrimitiveType GetArithmeticType(PrimitiveType pt, bool unsigned)
        {
            pt = PrimitiveImpl.ResolveIntPtrType(pt);

            switch (pt)
            {
                case (PrimitiveType.Bool):
                case (PrimitiveType.Char):
                case (PrimitiveType.I1):
                case (PrimitiveType.U1):
                case (PrimitiveType.I2):
                case (PrimitiveType.U2):
                case (PrimitiveType.I4):
                case (PrimitiveType.U4):
                    // Every integer type of four bytes or fewer, Bool and Char included, widens to
                    // a 32-bit type whose signedness comes from the flag rather than from the
                    // source: U4 with unsigned false gives I4.
                    return unsigned ? PrimitiveType.U4 : PrimitiveType.I4;

                case (PrimitiveType.I8):
                case (PrimitiveType.U8):
                    // Eight-byte integers keep their width, and again the flag alone picks I8 or
                    // U8.
                    return unsigned ? PrimitiveType.U8 : PrimitiveType.I8;

                case (PrimitiveType.R4):
                case (PrimitiveType.R8):
                    // Both float widths compute in double, so R4 arithmetic runs at R8 precision.
                    return PrimitiveType.R8;

                // Invalid, and anything else not listed, throws InvalidOperationException.
                case (PrimitiveType.U):
                default:
                    throw AssertAndThrow("Invalid primitive type");
            }
        }

        /// <summary>
        /// Returns rather than throws the exception, so callers write throw AssertAndThrow(...),
        /// which the compiler treats as ending that path; DebuggerStepThrough keeps the debugger
        /// from stepping into this helper. It performs no assertion and always yields
        /// InvalidOperationException.
        /// </summary>
        [DebuggerStepThrough]
        private static System.Exception AssertAndThrow(string msg)
        {
            return new InvalidOperationException(msg);
        }

        // Returns the mask covering the valid bits of the given type
        internal static ulong GetValidMaskForType(PrimitiveType pt)
        {
            pt = PrimitiveImpl.ResolveIntPtrType(pt);

            // Masks follow storage width: Bool covers only bit 0, Char shares 0xFFFF with the
            // two-byte integers, and floats have no integer mask and throw
            // AssertedInterpreterExecutionException.
            switch (pt)
            {
                case (PrimitiveType.Bool):
                    return 0x01UL;
                case (PrimitiveType.I1):
                case (PrimitiveType.U1):
                    return 0xFFUL;
                case (PrimitiveType.Char):
                case (PrimitiveType.I2):
                case (PrimitiveType.U2):
                    return 0xFFFFUL;
                case (PrimitiveType.I4):
                case (PrimitiveType.U4):
                    return 0xFFFFFFFFUL;
                case (PrimitiveType.I8):
                case (PrimitiveType.U8):
                    return 0xFFFFFFFFFFFFFFFFUL;
                case (PrimitiveType.R4):
                case (PrimitiveType.R8):
                default:
                    throw new AssertedInterpreterExecutionException("No valid mask for type");
            }
        }

        // Given a primitive type determines whether it is signed
        // (that is, converting something to it considers the sign bit
        //  of the input)
        internal static bool IsSigned(PrimitiveType pt)
        {
            // Floats and Invalid are not integers here and reach the default, which throws
            // AssertedInterpreterExecutionException.
            switch (pt)
            {
                case (PrimitiveType.Char):
                case (PrimitiveType.I1):
                case (PrimitiveType.I2):
                case (PrimitiveType.I4):
                case (PrimitiveType.I8):
                case (PrimitiveType.I):
                    return true;
                case (PrimitiveType.Bool):
                case (PrimitiveType.U1):
                case (PrimitiveType.U2):
                case (PrimitiveType.U4):
                case (PrimitiveType.U8):
                case (PrimitiveType.U):
                    return false;
                default:
                    throw new AssertedInterpreterExecutionException("Non-integer type passed in");
            }
        }

        // Returns the sign bit mask for the given signed integer type
        internal static ulong GetSignMask(PrimitiveType pt)
        {
            pt = PrimitiveImpl.ResolveIntPtrType(pt);

            switch (pt)
            {
                case (PrimitiveType.I1):
                    return 0x80UL;
                case (PrimitiveType.Char):
                case (PrimitiveType.I2):
                    return 0x8000UL;
                case (PrimitiveType.I4):
                    return 0x80000000UL;
                case (PrimitiveType.I8):
                    return 0x8000000000000000UL;
                default:
                    throw new AssertedInterpreterExecutionException("Non-signed-integer type passed in");
            }
        }


        // All ToXXXInternal functions are workarounds for byte ordering in the "To" family of methods

        private static byte ToByteInternal(byte[] b, int idx)
        {
            // Reads the one byte at idx; with a single byte there is no byte order to handle.
            return b[idx];
        }

        /// <summary>
        /// The cast reinterprets the byte in two's complement, so 0xFF reads as -1 and 0x7F as 127.
        /// </summary>
        private static sbyte ToSByteInternal(byte[] b, int idx)
        {
            return ((sbyte)(b[idx]));
        }

        private static System.IntPtr ToIntPtrInternal(byte[] b, int idx)
        {
            switch (ResolveIntPtrType(PrimitiveType.I))
            {
                case (PrimitiveType.I4):
                    return new IntPtr(System.BitConverter.ToInt32(b, idx));
                case (PrimitiveType.I8):
                    return new IntPtr(System.BitConverter.ToInt64(b, idx));
                default:
                    // Only a pointer width other than four or eight bytes can reach this throw.
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Counterpart of ToIntPtrInternal for U, reading an unsigned four- or eight-byte value by
        /// the resolved width.
        /// </summary>
        private static System.UIntPtr ToUIntPtrInternal(byte[] b, int idx)
        {
            switch (ResolveIntPtrType(PrimitiveType.U))
            {
                case (PrimitiveType.U4):
                    return new UIntPtr(System.BitConverter.ToUInt32(b, idx));
                case (PrimitiveType.U8):
                    return new UIntPtr(System.BitConverter.ToUInt64(b, idx));
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
