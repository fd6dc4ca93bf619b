/*
 * Models an integer primitive of a given PrimitiveType as a value plus a mask that marks which
 * bits are known, so results can be true, false or unknown (null). CreateFromPrimitiveValue builds
 * a fully known value from a boxed primitive, cut to the type's valid mask. Conversions,
 * comparisons and bitwise operations then carry that knowledge forward; for example, AND with a
 * known zero bit gives a known zero. IntPtr and UIntPtr are mapped to a fixed-size type through
 * PrimitiveImpl.ResolveIntPtrType before converting, and relabelled afterwards. GetAsBoxedValue
 * turns the result back into a boxed host value.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Ilrun
{
    [DebuggerDisplay("{DebuggerDisplay()}")]
    class Integer
    {
        /// <summary>
        /// The type whose valid mask and signedness drive conversions and comparisons.
        /// </summary>
        PrimitiveType m_type;
        /// <summary>
        /// Bit pattern of the value; a bit is meaningful only where m_mask has a 1.
        /// </summary>
        ulong m_value;
        /// <summary>
        /// A 1 bit means the matching bit of m_value is known; the value is fully known when this
        /// equals the type's valid mask.
        /// </summary>
        ulong m_mask;
        internal Integer(PrimitiveType type, ulong value, ulong mask)
        {
            m_type = type;
            m_value = value;
            m_mask = mask;
        }
        /// <summary>
        /// Returns a fully known Integer, or null for a type not handled here.
        /// </summary>
        internal static Integer CreateFromPrimitiveValue(PrimitiveValue pv)
        {
            PrimitiveType type = pv.PrimType;
            ulong validMask = PrimitiveImpl.GetValidMaskForType(type);
            ulong value;
            switch (type)
            {
                case PrimitiveType.Boolean:
                    // Boolean is stored as 1 for true and 0 for false.
                    value = ((bool)pv.BoxedValue) ? 1 : (ulong)0;
                    break;
                case PrimitiveType.SByte:
                    // SByte goes through byte, so -1 becomes 0xFF rather than a 64-bit all-ones
                    // pattern.
                    value = (byte)(sbyte)pv.BoxedValue;
                    break;
                case PrimitiveType.Int16:
                    // Signed casts to ulong sign-extend to 64 bits; the masking below cuts the
                    // result back to the type's width.
                    value = (ulong)(short)pv.BoxedValue;
                    break;
                case PrimitiveType.Char:
                    value = (char)pv.BoxedValue;
                    break;
                case PrimitiveType.Int32:
                    value = (ulong)(int)pv.BoxedValue;
                    break;
                case PrimitiveType.Int64:
                    value = (ulong)(long)pv.BoxedValue;
                    break;
                case PrimitiveType.IntPtr:
                    // IntPtr is read through long so a negative pointer-sized value sign-extends
                    // before masking.
                    value = (ulong)(long)(IntPtr)pv.BoxedValue;
                    break;
                case PrimitiveType.Byte:
                    value = (byte)pv.BoxedValue;
                    break;
                case PrimitiveType.UInt16:
                    value = (ushort)pv.BoxedValue;
                    break;
                case PrimitiveType.UInt32:
                    value = (uint)pv.BoxedValue;
                    break;
                case PrimitiveType.UInt64:
                    value = (ulong)pv.BoxedValue;
                    break;
                case PrimitiveType.UIntPtr:
                    value = (ulong)(UIntPtr)pv.BoxedValue;
                    break;
                // Any other primitive type is not an integer here and yields null.
                default:
                    return null;
            }

            // Drops bits outside the type; with a 16-bit valid mask, Int16 -2 becomes
            // 0xFFFFFFFFFFFFFFFE and then 0xFFFE.
            value &= validMask;

            return new Integer(type, value, validMask);
        }
        internal PrimitiveType Type
        {
            get { return m_type; }
        }
        internal ulong Value
        {
            get { return m_value; }
        }
        internal ulong Mask
        {
            get { return m_mask; }
        }
        /// <summary>
        /// True if any known bit is 1; false only when every bit is known and all are zero;
        /// otherwise null.
        /// </summary>
        internal bool? IsTrue()
        {
            if ((m_value & m_mask) != 0)
            {
                return true;
            }
            if (this.AreAllBitsValidForType())
            {
                return false;
            }
            return null;
        }
        /// <summary>
        /// Reinterprets the bits as another type, truncating or extending without range checks.
        /// Pointer types are resolved to their fixed-size type for the work, and a pointer target
        /// is relabelled afterwards so the caller still sees IntPtr or UIntPtr.
        /// </summary>
        internal Integer ConvertUnsafe(PrimitiveType type)
        {
            PrimitiveType realType = PrimitiveImpl.ResolveIntPtrType(type);
            Integer retval = this.ResolveIntPtr().ConvertUnsafeInternal(realType);
            if (type == PrimitiveType.IntPtr || type == PrimitiveType.UIntPtr)
            {
                return new Integer(type, retval.m_value, retval.m_mask);
            }

            return retval;
        }
        internal Integer ResolveIntPtr()
        {
            // Returns this unchanged when the type is not pointer-sized, so callers may always use
            // the result.
            PrimitiveType realType = PrimitiveImpl.ResolveIntPtrType(m_type);
            if (realType == m_type)
            {
                return this;
            }

            return new Integer(realType, m_value, m_mask);
        }
        /// <summary>
        /// Expects both types already resolved from pointer types; Boolean is handled by truthiness
        /// rather than by bits.
        /// </summary>
        private Integer ConvertUnsafeInternal(PrimitiveType type)
        {
            if (type == m_type)
            {
                return this;
            }
            if (type == PrimitiveType.Boolean)
            {
                return this.ConvertToBoolean();
            }

            ulong newValidMask = PrimitiveImpl.GetValidMaskForType(type);
            ulong retMask;
            ulong retval;
            if (this.IsNarrowingConversion(type))
            {
                // Narrowing keeps only the low bits that fit the new type, and their knowledge.
                retMask = m_mask & newValidMask;
                retval = (m_value & retMask);
                return new Integer(type, retval, retMask);
            }
            if (this.IsSameSizeConversion(type))
            {
                // Same-size conversion keeps the bits, so Int32 -1 becomes UInt32 0xFFFFFFFF.
                retval = m_value;
                retMask = m_mask;
                return new Integer(type, retval, retMask);
            }

            ulong oldValidMask = PrimitiveImpl.GetValidMaskForType(m_type);
            // The high bits that the wider type adds.
            ulong bitsToAddToMask = newValidMask & ~oldValidMask;
            retMask = m_mask;
            retval = m_value;
            // Signed to signed sign-extends: a known negative fills the new bits with known ones,
            // a known non-negative leaves them as known zeros, and an unknown sign leaves them
            // unknown.
            if (PrimitiveImpl.IsSigned(m_type) && PrimitiveImpl.IsSigned(type))
            {
                var isNegative = this.IsNegative();
                if (isNegative == true)
                {
                    retMask |= bitsToAddToMask;
                    retval |= bitsToAddToMask;
                }
                else if (isNegative == false)
                {
                    retMask |= bitsToAddToMask;
                }
            }
            else
            {
                // When either side is unsigned, the new high bits are marked known; their value
                // bits stay as in m_value.
                retMask |= bitsToAddToMask;
            }

            return new Integer(type, retval, retMask);
        }

        /// <summary>
        /// Three-valued check of whether the value fits the target type: true if it surely fits,
        /// false if it surely does not, null if unknown bits decide it.
        /// </summary>
        internal bool? CanConvertWithoutTruncation(PrimitiveType type)
        {
            type = PrimitiveImpl.ResolveIntPtrType(type);
            if (m_type == PrimitiveType.IntPtr || m_type == PrimitiveType.UIntPtr)
            {
                // A pointer-typed source is first resolved to its fixed-size type and checked
                // again.
                return ResolveIntPtr().CanConvertWithoutTruncation(type);
            }
            if (type == m_type)
            {
                return true;
            }

            ulong oldValidMask = PrimitiveImpl.GetValidMaskForType(m_type);
            ulong newValidMask = PrimitiveImpl.GetValidMaskForType(type);

            bool oldSign = PrimitiveImpl.IsSigned(m_type);
            bool newSign = PrimitiveImpl.IsSigned(type);

            // Same width but different signedness fits only when the signed side's sign bit is
            // zero; UInt32 0x80000000 into Int32 gives false, and an unknown sign bit gives null.
            if (oldValidMask == newValidMask)
            {
                if (oldSign == newSign)
                {
                    return true;
                }

                ulong signMask = oldSign ? PrimitiveImpl.GetSignMask(m_type) : PrimitiveImpl.GetSignMask(type);
                if ((m_mask & signMask) != 0)
                {
                    return ((m_value & signMask) == 0);
                }
                return null;
            }
            // Widening from unsigned, or from signed to signed, always fits, as with Byte into
            // Int32.
            if (oldValidMask <= newValidMask && (!oldSign || newSign))
            {
                return true;
            }
            // Bits the target cannot hold, plus the target's sign bit; to fit they must all be
            // ones for a negative value or all zeros otherwise.
            ulong extraBits = (oldValidMask & ~newValidMask);
            if (newSign)
            {
                extraBits |= PrimitiveImpl.GetSignMask(type);
            }
            var isNegative = this.IsNegative();
            if (isNegative == null)
            {
                return null;
            }
            // A negative value never fits an unsigned target; Int32 -5 into Int16 has all the
            // extra bits set and returns true.
            if (isNegative.Value)
            {
                if (newSign == false)
                {
                    return false;
                }

                if ((m_value & extraBits) == extraBits)
                {
                    return true;
                }
                // A known zero among the extra bits of a negative value means it falls below the
                // target's range.
                if ((m_mask & extraBits & ~m_value) != 0)
                {
                    return false;
                }
                return null;
            }
            // For a non-negative value, any set extra bit overflows the target, as with Int32
            // 70000 into Int16.
            if ((m_value & extraBits) != 0)
            {
                return false;
            }
            if ((m_mask & extraBits) == extraBits)
            {
                return true;
            }
            return null;
        }
        /// <summary>
        /// Unsigned types are never negative; for signed types the answer is null when the sign bit
        /// is unknown.
        /// </summary>
        private bool? IsNegative()
        {
            if (PrimitiveImpl.IsSigned(m_type))
            {
                ulong signMask = PrimitiveImpl.GetSignMask(m_type);
                if ((m_mask & signMask) != 0)
                {
                    return (m_value & signMask) != 0;
                }

                return null;
            }
            return false;
        }
        private bool IsNarrowingConversion(PrimitiveType type)
        {
            return PrimitiveImpl.GetSize(type) < PrimitiveImpl.GetSize(m_type);
        }
        private bool IsSameSizeConversion(PrimitiveType type)
        {
            return PrimitiveImpl.GetSize(type) == PrimitiveImpl.GetSize(m_type);
        }
        /// <summary>
        /// Unknown truthiness yields a Boolean with mask 0, so nothing about it is known.
        /// </summary>
        private Integer ConvertToBoolean()
        {
            bool? boolValue = this.IsTrue();
            if (boolValue == null)
            {
                return new Integer(PrimitiveType.Boolean, 0, 0);
            }
            if (boolValue == true)
            {
                return new Integer(PrimitiveType.Boolean, 1, 1);
            }
            return new Integer(PrimitiveType.Boolean, 0, 1);
        }
        /// <summary>
        /// Different stored values give false; equal values count as true only when both sides are
        /// fully known, otherwise null.
        /// </summary>
        internal bool? IsEqualTo(Integer value)
        {
            if (m_value != value.m_value)
            {
                return false;
            }
            if (!this.AreAllBitsValidForType() || !value.AreAllBitsValidForType())
            {
                return null;
            }
            return true;
        }
        /// <summary>
        /// Only fully known values are compared. Both are widened to 64 bits using this value's
        /// signedness, so Int16 -1 against Int16 1 compares -1 with 1 and returns -1.
        /// </summary>
        internal int? CompareTo(Integer value)
        {
            if (!this.AreAllBitsValidForType() || !value.AreAllBitsValidForType())
            {
                return null;
            }

            Integer lhs;
            Integer rhs;

            if (PrimitiveImpl.IsSigned(m_type))
            {
                lhs = this.ConvertUnsafe(PrimitiveType.Int64);
                rhs = value.ConvertUnsafe(PrimitiveType.Int64);
                if ((long)lhs.m_value < (long)rhs.m_value)
                {
                    return -1;
                }
                if ((long)lhs.m_value != (long)rhs.m_value)
                {
                    return 1;
                }
                return 0;
            }

            lhs = this.ConvertUnsafe(PrimitiveType.UInt64);
            rhs = value.ConvertUnsafe(PrimitiveType.UInt64);
            if (lhs.m_value < rhs.m_value)
            {
                return -1;
            }
            if (lhs.m_value != rhs.m_value)
            {
                return 1;
            }
            return 0;
        }
        internal Integer BitAnd(Integer other)
        {
            ulong resultValue = m_value & other.m_value;
            // A result bit is known when both inputs know it, or when either input has it as a
            // known zero, because 0 AND anything is 0.
            ulong resultMask =
                (m_mask & other.m_mask
                | m_mask & ~m_value
                | other.m_mask & ~other.m_value
                | 0);

            // The result keeps this value's type whatever the other operand's type is.
            var result = new Integer(m_type, resultValue, resultMask);
            return result;
        }

        internal Integer BitOr(Integer other)
        {
            ulong resultValue = m_value | other.m_value;
            // A result bit counts as known when both inputs know it, or when it is set in the
            // combined value.
            ulong resultMask = (m_mask & other.m_mask) | resultValue;

            var result = new Integer(m_type, resultValue, resultMask);
            return result;
        }

        internal PrimitiveValue GetAsPrimitiveValue()
        {
            return new PrimitiveValue(this.GetAsBoxedValue());
        }
        /// <summary>
        /// Boolean goes through IsTrue().Value, which throws InvalidOperationException when
        /// truthiness is unknown.
        /// </summary>
        internal object GetAsBoxedValue()
        {
            switch (m_type)
            {
                case PrimitiveType.Boolean:
                    return IsTrue().Value;
                case PrimitiveType.Char:
                    return (char)m_value;
                case PrimitiveType.SByte:
                    return (sbyte)m_value;
                case PrimitiveType.Int16:
                    return (short)m_value;
                case PrimitiveType.Int32:
                    return (int)m_value;
                case PrimitiveType.Int64:
                    return (long)m_value;
                case PrimitiveType.IntPtr:
                    return (IntPtr)(long)m_value;
                case PrimitiveType.Byte:
                    return (byte)m_value;
                case PrimitiveType.UInt16:
                    return (ushort)m_value;
                case PrimitiveType.UInt32:
                    return (uint)m_value;
                case PrimitiveType.UInt64:
                    return (ulong)m_value;
                case PrimitiveType.UIntPtr:
                    return (UIntPtr)m_value;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Prints the type name and the decimal value; the mask is not shown.
        /// </summary>
        public override string ToString()
        {
            string typeAsString;
            switch (m_type)
            {
                case PrimitiveType.Boolean: typeAsString = "Bool"; break;
                case PrimitiveType.Char: typeAsString = "Char"; break;
                case PrimitiveType.SByte: typeAsString = "SByte"; break;
                case PrimitiveType.Int16: typeAsString = "Int16"; break;
                case PrimitiveType.Int32: typeAsString = "Int32"; break;
                case PrimitiveType.Int64: typeAsString = "Int64"; break;
                case PrimitiveType.IntPtr: typeAsString = "IntPtr"; break;
                case PrimitiveType.Byte: typeAsString = "Byte"; break;
                case PrimitiveType.UInt16: typeAsString = "UInt16"; break;
                case PrimitiveType.UInt32: typeAsString = "UInt32"; break;
                case PrimitiveType.UInt64: typeAsString = "UInt64"; break;
                case PrimitiveType.UIntPtr: typeAsString = "UIntPtr"; break;
                default: typeAsString = "Unknown Interger Type"; break;
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", typeAsString, m_value);
        }
        /// <summary>
        /// Shows the type with value and mask in hex, padded to at least eight digits each.
        /// </summary>
        internal string DebuggerDisplay()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append(Type);
            sb.Append(": ");
            sb.Append('{');
            sb.AppendFormat("0x{0:x8},0x{1:x8}", Value, Mask);
            sb.Append('}');
            return sb.ToString();
        }
        internal bool AreAllBitsValidForType()
        {
            return m_mask == PrimitiveImpl.GetValidMaskForType(m_type);
        }
    }
}
