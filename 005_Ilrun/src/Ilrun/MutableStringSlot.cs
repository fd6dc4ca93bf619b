/*
 * Models a string whose characters can be written in place, so interpreted code that fills a
 * string through a char pointer and its length field behaves as expected. The slot keeps its own
 * char buffer and a separate logical length. Field access recognises the runtime's string field
 * names in both the older spelling and the .NET Core spelling. Converting the slot to a pointer
 * yields the nested pointer type, whose element writes land in the buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using System.Diagnostics.Contracts;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class MutableStringSlot : DefaultSlot
	{
		private int m_stringLength;
		private char[] m_chars;
		private Type m_type;

		private const string StringLengthFieldName = "m_stringLength";
		private const string StringLengthFieldNameNetCore = "_stringLength";
		private const string ArrayLengthFieldName = "m_arrayLength";
		private const string FirstCharFieldName = "m_firstChar";
		private const string FirstCharFieldNameNetCore = "_firstChar";

		internal MutableStringSlot(int length, IHost host)
			: base(host)
		{
			// The buffer is four chars longer than the requested length. ArrayLength reports the
			// whole buffer, extra chars included, while m_stringLength alone decides how many
			// chars GetStringWorker returns.
			m_chars = new char[length + 4];
			m_stringLength = length;
			m_type = host.TypeUniverse.GetBuiltInType(CorElementType.String);
		}

		public override string ToString()
		{
			// Shows the whole buffer, including any chars past the logical length.
			return "Mutable string: \"" + new string(m_chars) + "\"";
		}

		protected internal override string GetStringWorker()
		{
			return new string(m_chars, 0, m_stringLength);
		}

		internal override ICollection<Slot> ChildSlots
		{
			get
			{
				return new Slot[] {};
			}
		}

		public override Type GetTypeX()
		{
			return m_type;
		}

		public override Slot GetField(FieldInfo field)
		{
			switch (field.Name)
			{
				case ArrayLengthFieldName:
					return Utility.GetSlotForInteger(this.SlotFactory, ArrayLength);
				case StringLengthFieldName:
				case StringLengthFieldNameNetCore:
					return Utility.GetSlotForInteger(this.SlotFactory, StringLength);
			}
			throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
		}

		public override Slot GetFieldAddress(FieldInfo field)
		{
			switch (field.Name)
			{
				case FirstCharFieldName:
				case FirstCharFieldNameNetCore:
					return DefaultHostUtility.GetAddressOfFirstChar(this);
			}
			throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
		}

		public override void SetField(Slot value, FieldInfo field)
		{
			switch (field.Name)
			{
				case StringLengthFieldName:
				case StringLengthFieldNameNetCore:
					// Only the visible end of the string moves; the buffer keeps its size.
					this.StringLength = value.GetAsInt32();
					return;
			}
			throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
		}

		private int ArrayLength
		{
			get
			{
				return m_chars.Length;
			}
		}

		private int StringLength
		{
			get
			{
				return m_stringLength;
			}

			set
			{
				m_stringLength = value;
			}
		}

		public override Slot ConvertToPointer(Type pointerType)
		{
			int offsetToStringData = DefaultHost.GetOffsetToStringData();
			// The pointer starts at byte offset 0 and records the host's offset to the string
			// data, which the index arithmetic below relies on.
			return new MutableStringPointerSlot(pointerType, this, 0, offsetToStringData);
		}

		class MutableStringPointerSlot : StringPointerSlot
		{
			internal MutableStringPointerSlot(Type pointerType, Slot sString, int offsetInBytes, int offsetToStringData)
				: base(pointerType, sString, offsetInBytes, offsetToStringData)
			{
			}

			protected override void SetArrayElement(Slot sArray, int index, Slot value)
			{
				MutableStringSlot slot = sArray as MutableStringSlot;
				char c = (char) value.GetAsInt32();
				// Indices count chars from the start of the object, so the string-data offset is
				// halved to chars and subtracted. With a 12-byte offset, index 6 writes
				// m_chars[0].
				int realIndex = index - this.OffsetToStringData/2;
				try
				{
					slot.m_chars[realIndex] = c;
				}
				catch (IndexOutOfRangeException)
				{
					throw new AssertedInterpreterExecutionException("Out of bounds index passed to MutableStringPointerSlot.SetArrayElement");
				}
			}

			protected override int GetArrayLength(Slot sArray)
			{
				// The length is reported in the same units as the indices, so the header chars are
				// added back: a 9-char buffer with a 12-byte offset gives 15.
				return (sArray as MutableStringSlot).ArrayLength + m_offsetToStringData/2;
			}

			protected override Slot ConvertToPointer(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
			{
				// Element offsets count chars, so they are doubled to bytes before being added to
				// the byte offset.
				return new MutableStringPointerSlot(pointerType, sArray, elementOffset*2 + byteOffset, OffsetToStringData);
			}
		}
	}
}
