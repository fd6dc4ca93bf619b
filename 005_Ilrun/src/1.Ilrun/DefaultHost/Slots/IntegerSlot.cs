/*
 * Holds an integer primitive. The slot's type is looked up from the integer's own type tag in the
 * host's built-in types. GetBytes serializes the value, field reads go to a CLR-version helper,
 * and TryAutoMarshal converts the value to an enum or another primitive as a new slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	/// <summary>
	/// A slot representing an integer.
	/// </summary>
    [DebuggerDisplay("{DebuggerDisplay()}")]
    internal class IntegerSlot : DefaultSlot
	{
		Integer m_value;
		/// <summary>
		/// The Type of this slot.
		/// </summary>
		Type m_type;

		/// <summary>
		/// Instantiates an IntegerSlot
		/// </summary>
		/// <param name="value">The integer value of the slot.</param>
		/// <param name="host">The host in which the slot was created.</param>
		internal IntegerSlot(Integer value, IHost host)
			: base(host)
		{
			m_value = value;
			m_type = host.TypeUniverse.GetBuiltInType(m_value.Type);
		}

		public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
		{
			// The value's primitive encoding is used only when all of its bits are valid for its
			// type; otherwise the base implementation supplies the bytes. slotOffset indexes into
			// that encoding, so a four-byte value read with slotOffset 2 and length 2 copies its
			// last two encoded bytes.
			if (m_value.AreAllBitsValidForType())
			{
				Array.Copy(PrimitiveImpl.GetBytes(m_value.GetAsPrimitiveValue()), slotOffset, buffer, bufferOffset, length);
			}
			else
			{
				base.GetBytes(buffer, bufferOffset, slotOffset, length);
			}
		}

		public override Type GetTypeX()
		{
			return m_type;
		}

		public override string ToString()
        {
            return m_value.ToString();
        }

        public override Slot GetField(FieldInfo field)
		{
			// Field reads on a primitive, such as its internal value field, are answered by the
			// helper for the host's CLR version.
			return ClrVersionUtility.GetClrVersion(this.Host).GetFieldOfPrimitive(this, field);
		}

		internal override Integer GetAsIntegerValue()
		{
			return m_value;
		}

		internal override ICollection<Slot> ChildSlots
		{
			get
			{
				return new Slot[0]; // No child slots for a simple integer type.
			}
		}

		internal override Slot TryAutoMarshal(Type expected)
		{
			// For an enum, the value is first converted to the enum's underlying type and then
			// wrapped. A long converted to an enum backed by int becomes an int, then an enum
			// slot.
			if (expected.IsEnum)
			{
				Slot underlyingType = TryAutoMarshal(Utility.GetUnderlyingEnumType(expected));
				return SlotFactory.GetSlotForEnum(expected, underlyingType);
			}
			else if (expected.IsPrimitive)
			{
				PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(expected);
				// The conversion produces a new slot, and this slot's value is left unchanged.
				return new IntegerSlot(m_value.ConvertUnsafe(primitiveType), Host);
			}
			return base.TryAutoMarshal(expected);
		}

        internal string DebuggerDisplay()
        {
            return "Integer: " + m_value.ToString();
        }
    }
}
