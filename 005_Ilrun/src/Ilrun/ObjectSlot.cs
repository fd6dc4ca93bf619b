/*
 * Represents reference-type instances for the interpreter as a dictionary of field values filled
 * on demand. AbstractObjectSlot stores the fields and lays them out as bytes using the object
 * layout from GetObjectLayout. It also builds a debugger string that copes with cycles. Cloning is
 * cached by memory epoch: SetField stamps dirtySince, CloneWorkAroundDirtySince takes the newest
 * stamp over the object and its field values, and CloneWorkaround reuses the last clone if nothing
 * has changed since it was made. ObjectSlot supplies default field values and keeps a captured
 * exception stack trace.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.Contracts;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

namespace Ilrun
{
	class ObjectSlot : AbstractObjectSlot
	{
		private ExceptionStackTrace m_capturedStackTrace;

		public ObjectSlot(Microsoft.VisualStudio.Debugger.Metadata.Type type, IHost host) : base(type, host)
		{
		}

		protected override Slot GetUninitializedField(FieldInfo field)
		{
			// A field that has not been written reads as the default value for its declared type.
			return VirtualMachine.GetDefaultValueForType(field.FieldType, this.SlotFactory);
		}

		internal override ExceptionStackTrace CapturedStackTrace
		{
			get
			{
				return m_capturedStackTrace;
			}
			set
			{
				m_capturedStackTrace = value;
			}
		}
	}

	[DebuggerDisplay("{DebuggerDisplay()}")]
	abstract class AbstractObjectSlot : DefaultSlot
	{
		private readonly Microsoft.VisualStudio.Debugger.Metadata.Type m_type;
		private Dictionary<FieldInfo, Slot> m_fields = new Dictionary<FieldInfo, Slot>();
		protected int dirtySince = 0;
		protected int lastCloned = 0;
		private bool isInvestigatedOnDirtySince = false;

		protected AbstractObjectSlot(Microsoft.VisualStudio.Debugger.Metadata.Type type, IHost host) : base(host)
		{
			m_type = type;
		}

		public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeX()
		{
			return m_type;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Object: {{{0}}}", m_type);
		}

		protected override void AssertValidImpl()
		{
		}

		internal override ICollection<Slot> ChildSlots
		{
			get
			{
				return m_fields.Values;
			}
		}

		public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
		{
			IObjectLayout objLayout = GetObjectLayout();
			// When the whole object is requested from offset zero, the field bytes go straight
			// into the caller's buffer. Otherwise a full image is built and the requested window
			// is copied out: slotOffset 4 with length 8 copies bytes 4 to 11.
			if (bufferOffset == 0 && slotOffset == 0 && length >= objLayout.ObjectSize)
			{
				GetBytesHelper(buffer, objLayout);
				return;
			}
			byte[] myBytes = new byte[objLayout.ObjectSize];
			GetBytesHelper(myBytes, objLayout);
			Array.Copy(myBytes, slotOffset, buffer, bufferOffset, length);
		}

		private void GetBytesHelper(byte[] buffer, IObjectLayout layout)
		{
			// Each stored field value is copied to its layout offset. Fields never read or set
			// have no entry, so their bytes keep whatever the buffer already held.
			foreach (var field_value in m_fields)
			{
				byte[] fieldBytes = field_value.Value.GetBytes();
				int fieldOffset = layout.GetFieldOffset(field_value.Key);
				int length = fieldBytes.Length;
				Array.Copy(fieldBytes, 0, buffer, fieldOffset, length);
			}
		}

		private string DebuggerDisplay()
		{
			// Objects are numbered from 1 in the order they are first seen, and a slot seen again
			// prints as "#n". That keeps cyclic graphs from recursing forever.
			Dictionary<Slot, int> objectDict = new Dictionary<Slot, int>();
			objectDict.Add(this, 1);
			return this.ToStringInternal(objectDict);
		}

		private string ToStringInternal(Dictionary<Slot, int> objectDict)
		{
			return m_type.FullName + "{#" + objectDict[this] + "}" + GetFieldsAsString(objectDict);
		}

		private string GetFieldsAsString(Dictionary<Slot, int> objectDict)
		{
			StringBuilder sb = new StringBuilder();
			if (m_fields.Count == 0)
			{
				sb.Append("[no initialized fields]");
			}
			foreach (var kvp in m_fields)
			{
				string valueString = "";
				int objectNumber;
				if (objectDict.TryGetValue(kvp.Value, out objectNumber))
				{
					valueString = "#" + objectNumber.ToString(CultureInfo.CurrentCulture);
				}
				else
				{
					// The next number is the count plus one: the root is #1, so the first new
					// field value becomes #2.
					objectNumber = objectDict.Count + 1;
					objectDict.Add(kvp.Value, objectNumber);

					valueString = kvp.Value is AbstractObjectSlot
						? ((AbstractObjectSlot) kvp.Value).ToStringInternal(objectDict)
						: kvp.Value.ToString() + "{#" + objectNumber.ToString(CultureInfo.CurrentCulture) + "}";
				}
				sb.Append("[" + kvp.Key.Name + "=" + valueString + "]");
			}
			return sb.ToString();
		}

		public override Slot GetField(FieldInfo field)
		{
			// The host gets first chance, so a special-cased read of an exception's stack trace
			// field bypasses the stored fields.
			Slot exceptionStackTraceSlot = ((DefaultHost) Host).SpecialCaseReadOfExceptionStackTraceField(field);
			if (exceptionStackTraceSlot != null)
			{
				return exceptionStackTraceSlot;
			}
			Slot value;
			if (!m_fields.TryGetValue(field, out value))
			{
				Slot newValue = GetUninitializedField(field);
				// The default is stored on first read, so later reads return the same slot.
				value = m_fields[field] = newValue;
			}
			return value;
		}

		protected abstract Slot GetUninitializedField(FieldInfo field);

		public override void SetField(Slot value, FieldInfo field)
		{
			m_fields[field] = value;
			this.dirtySince = Host.CurrentMemoryEpoch;
		}

		public override Slot CloneWorkaround(CloneWorkaroundContext context)
		{
			// lastCloned is 0 when no clone has been taken. Otherwise, if the last clone is newer
			// than every change, the earlier clone is reused from the execution tracker. For
			// example, with lastCloned 7 and newest change 5, entry 6 is returned.
			if (lastCloned != 0 && lastCloned > CloneWorkAroundDirtySince)
				return Host.ExecutionTracker[lastCloned - 1].Value;
			var clone = new ObjectSlot(m_type, this.Host);
			CloneFields(clone, context);
			// Only the outermost clone records the epoch; nested field clones do not.
			if (context.CurrentDepth == 0)
				lastCloned = Host.CurrentMemoryEpoch;

			return clone;
		}

		public override int CloneWorkAroundDirtySince
		{
			get
			{
				if (isInvestigatedOnDirtySince)
				{
					return dirtySince;
				}
				// The flag is set while field values are visited, so a cycle that leads back here
				// returns the plain dirtySince instead of recursing. The result is the largest
				// stamp found.
				isInvestigatedOnDirtySince = true;
				int d= new[]{dirtySince}.Union(m_fields.Select(x => x.Value.CloneWorkAroundDirtySince)).Max();
				isInvestigatedOnDirtySince = false;
				return d;
			}
		}

		protected void CloneFields(ObjectSlot slot, CloneWorkaroundContext context)
		{
			foreach (KeyValuePair<FieldInfo, Slot> fieldsValue in m_fields)
			{
				// The context maps each field value. SetField on the clone also stamps the clone's
				// dirtySince.
				slot.SetField(context.GetSlotForSource(fieldsValue.Value), fieldsValue.Key);
			}
		}
	}
}
