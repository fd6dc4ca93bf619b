/*
 * Wraps another slot as a string handle on the stack and keeps it reachable as a child slot. A
 * value-type copy wraps the same backing slot instance, so a write through either copy is seen by
 * both.
 */
using System;
using System.Collections.Generic;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    class StringHandleOnStackSlot : HookedObjectSlot
    {
        /// <summary>
        /// The slot this handle refers to; shared, not cloned, by MakeValueTypeCopy.
        /// </summary>
        private Slot m_backingSlot;
        private IHost m_host;
        private Type m_type;

        public StringHandleOnStackSlot(IHost host, Type type, Slot backingSlot)
            : base(host, type)
        {
            m_backingSlot = backingSlot;
            m_host = host;
            m_type = type;
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get
            {
                // Listing the backing slot as a child keeps it reachable from this handle.
                return new Slot[] { m_backingSlot };
            }
        }

        public override Slot MakeValueTypeCopy()
        {
            return new StringHandleOnStackSlot(m_host, m_type, m_backingSlot);
        }

        internal Slot BackingSlot
        {
            get { return m_backingSlot; }
        }
    }
}
