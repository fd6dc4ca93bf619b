/*
 * Acts as a managed reference to one stored value and is typed as a by-ref of its static type.
 * LoadIndirect returns the held slot. StoreIndirect replaces it only when the placeholder is
 * writable and the new value is an instance of the static type, and throws otherwise.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.Contracts;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class PlaceholderSlot : BaseAddressSlot
	{
		private Slot m_slot;
		private Microsoft.VisualStudio.Debugger.Metadata.Type m_staticType;
		private bool m_fReadOnly;

		/// <summary>
		/// The host is taken from the initial value, so that value cannot be null.
		/// </summary>
		public PlaceholderSlot(Type staticType, Slot initialValue, bool fReadOnly) : base(initialValue.Host)
		{
			m_slot = initialValue;
			m_staticType = staticType;
			m_fReadOnly = fReadOnly;
		}

		internal override ICollection<Slot> ChildSlots
		{
			get
			{
				return new Slot[] {m_slot};
			}
		}

		public override Type GetTypeX()
		{
			return m_staticType.MakeByRefType();
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Placeholder containing {0}", m_slot);
		}

		public override Slot LoadIndirect()
		{
			return m_slot;
		}

		public override void StoreIndirect(Slot value)
		{
			if (m_fReadOnly)
				throw new InterpreterExecutionException("Cannot modify read-only slot");
			if (Stuff.IsInst(value, m_staticType, true))
				m_slot = value;
			else
				throw new InterpreterExecutionException("Cannot assign; value wrong type");
		}
	}
}
