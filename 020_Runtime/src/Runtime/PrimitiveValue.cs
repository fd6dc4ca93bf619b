using System;
using System.Globalization;

namespace Ilrun
{
    /// <summary>
    /// A value of one of the runtime's primitive types (<see cref="PrimitiveType"/>): the boxed host value and its type.
    /// The arithmetic (<see cref="PrimitiveImpl"/>) reads it through the ValueAs* views, which reinterpret the value
    /// the way the evaluation stack does (an I4 read as UInt32 keeps its bits).
    /// </summary>
    internal sealed class PrimitiveValue
    {
        private readonly object m_value;
        private readonly PrimitiveType m_type;

        public PrimitiveValue(bool value) : this(value, PrimitiveType.Bool) { }
        public PrimitiveValue(char value) : this(value, PrimitiveType.Char) { }
        public PrimitiveValue(sbyte value) : this(value, PrimitiveType.I1) { }
        public PrimitiveValue(byte value) : this(value, PrimitiveType.U1) { }
        public PrimitiveValue(short value) : this(value, PrimitiveType.I2) { }
        public PrimitiveValue(ushort value) : this(value, PrimitiveType.U2) { }
        public PrimitiveValue(int value) : this(value, PrimitiveType.I4) { }
        public PrimitiveValue(uint value) : this(value, PrimitiveType.U4) { }
        public PrimitiveValue(long value) : this(value, PrimitiveType.I8) { }
        public PrimitiveValue(ulong value) : this(value, PrimitiveType.U8) { }
        public PrimitiveValue(float value) : this(value, PrimitiveType.R4) { }
        public PrimitiveValue(double value) : this(value, PrimitiveType.R8) { }
        public PrimitiveValue(IntPtr value) : this(value, PrimitiveType.I) { }
        public PrimitiveValue(UIntPtr value) : this(value, PrimitiveType.U) { }

        /// <summary>A boxed primitive (or enum, taken as its underlying value); its type says which primitive.</summary>
        public PrimitiveValue(object boxedValue)
        {
            var primitive = boxedValue as PrimitiveValue;
            if (primitive != null)
            {
                m_type = primitive.m_type;
                m_value = primitive.m_value;
                return;
            }
            if (boxedValue == null)
            {
                throw new ArgumentNullException(nameof(boxedValue));
            }
            if (boxedValue is Enum)
            {
                boxedValue = Convert.ChangeType(boxedValue, Enum.GetUnderlyingType(boxedValue.GetType()), CultureInfo.InvariantCulture);
            }
            m_type = PrimitiveImpl.GetPrimitiveTypeFromSystemType(boxedValue.GetType());
            m_value = boxedValue;
        }

        /// <summary>The value <paramref name="value"/> as a <paramref name="type"/>, its bits kept where the sizes allow.</summary>
        public PrimitiveValue(object value, PrimitiveType type)
        {
            m_type = type;
            m_value = ToType(value, type);
        }

        public object BoxedValue
        {
            get { return m_value; }
        }

        public PrimitiveType PrimType
        {
            get { return m_type; }
        }

        public PrimitiveType Type
        {
            get { return m_type; }
        }

        public int ValueAsInt32
        {
            get { return unchecked((int)ValueAsInt64); }
        }

        public uint ValueAsUInt32
        {
            get { return unchecked((uint)ValueAsUInt64); }
        }

        public long ValueAsInt64
        {
            get
            {
                switch (m_type)
                {
                    case PrimitiveType.R4: return unchecked((long)(float)m_value);
                    case PrimitiveType.R8: return unchecked((long)(double)m_value);
                    case PrimitiveType.U8: return unchecked((long)(ulong)m_value);
                    case PrimitiveType.U: return unchecked((long)((UIntPtr)m_value).ToUInt64());
                    case PrimitiveType.I: return ((IntPtr)m_value).ToInt64();
                    case PrimitiveType.Bool: return (bool)m_value ? 1 : 0;
                    case PrimitiveType.Char: return (char)m_value;
                    default: return Convert.ToInt64(m_value, CultureInfo.InvariantCulture);
                }
            }
        }

        public ulong ValueAsUInt64
        {
            get
            {
                switch (m_type)
                {
                    case PrimitiveType.U8: return (ulong)m_value;
                    case PrimitiveType.U: return ((UIntPtr)m_value).ToUInt64();
                    case PrimitiveType.R4: return unchecked((ulong)(float)m_value);
                    case PrimitiveType.R8: return unchecked((ulong)(double)m_value);
                    case PrimitiveType.U1: case PrimitiveType.U2: case PrimitiveType.U4: case PrimitiveType.Char: case PrimitiveType.Bool:
                        return unchecked((ulong)ValueAsInt64);
                    default:
                        // Signed values keep their bits, as on the evaluation stack.
                        return unchecked((ulong)ValueAsInt64);
                }
            }
        }

        public double ValueAsDouble
        {
            get
            {
                switch (m_type)
                {
                    case PrimitiveType.R4: return (float)m_value;
                    case PrimitiveType.R8: return (double)m_value;
                    case PrimitiveType.U1: case PrimitiveType.U2: case PrimitiveType.U4: case PrimitiveType.U8: case PrimitiveType.U:
                        return ValueAsUInt64;
                    default: return ValueAsInt64;
                }
            }
        }

        public IntPtr ValueAsIntPtr
        {
            get { return new IntPtr(ValueAsInt64); }
        }

        public UIntPtr ValueAsUIntPtr
        {
            get { return new UIntPtr(ValueAsUInt64); }
        }

        public string AsDebugString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", PrimitiveImpl.GetNameOfPrimitiveType(m_type), m_value);
        }

        public override string ToString()
        {
            return Convert.ToString(m_value, CultureInfo.InvariantCulture);
        }

        private static object ToType(object value, PrimitiveType type)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            PrimitiveValue source = value is PrimitiveValue ? (PrimitiveValue)value : new PrimitiveValue(value);
            if (source.m_type == type)
            {
                return source.m_value;
            }
            unchecked
            {
                switch (type)
                {
                    case PrimitiveType.Bool: return source.ValueAsInt64 != 0;
                    case PrimitiveType.Char: return (char)source.ValueAsInt64;
                    case PrimitiveType.I1: return (sbyte)source.ValueAsInt64;
                    case PrimitiveType.U1: return (byte)source.ValueAsInt64;
                    case PrimitiveType.I2: return (short)source.ValueAsInt64;
                    case PrimitiveType.U2: return (ushort)source.ValueAsInt64;
                    case PrimitiveType.I4: return (int)source.ValueAsInt64;
                    case PrimitiveType.U4: return (uint)source.ValueAsUInt64;
                    case PrimitiveType.I8: return source.ValueAsInt64;
                    case PrimitiveType.U8: return source.ValueAsUInt64;
                    case PrimitiveType.R4: return (float)source.ValueAsDouble;
                    case PrimitiveType.R8: return source.ValueAsDouble;
                    case PrimitiveType.I: return new IntPtr(source.ValueAsInt64);
                    case PrimitiveType.U: return new UIntPtr(source.ValueAsUInt64);
                    default: throw new ArgumentException("Not a primitive type: " + type, nameof(type));
                }
            }
        }
    }
}
