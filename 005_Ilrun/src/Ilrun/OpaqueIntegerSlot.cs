/*
 * Stands for an integer whose value could not be read. It keeps the exception from that attempt
 * and rethrows it from GetBytes and ConvertToPointer, so the failure surfaces only when the bytes
 * are actually needed. ToString gives a fixed placeholder, and GetField returns the slot itself,
 * so field reads stay opaque too.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.Contracts;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class OpaqueIntegerSlot : DefaultSlot
	{
		public readonly Exception AccessException;
		private Microsoft.VisualStudio.Debugger.Metadata.Type m_type;

		public OpaqueIntegerSlot(Type type, Exception accessException, IHost host) : base(host)
		{
			this.AccessException = accessException;
			m_type = type;
		}

		public override string ToString()
		{
			return "Unknown Integer Value";
		}

		public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
		{
			throw this.AccessException;
		}

		public override Slot ConvertToPointer(Type pointerType)
		{
			throw this.AccessException;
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
			return this;
		}
	}
}
