/*
 * Represents a null reference that still carries a static type: IsNull always reports true,
 * GetTypeX returns the type given at construction, and there are no child slots.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.Contracts;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class NullSlot : DefaultSlot
	{
		private Type m_type;

		internal NullSlot(DefaultHost host, Type type) : base(host)
		{
			m_type = type;
		}

		public override bool IsNull()
		{
			return true;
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
	}
}
