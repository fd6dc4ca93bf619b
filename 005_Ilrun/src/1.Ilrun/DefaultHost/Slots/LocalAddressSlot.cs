/*
 * Represents the address of a local variable, held as a frame and a local index. The slot keeps no
 * copy of the value. Loads, stores, its type and its virtual address are all looked up from the
 * frame at the time of use, so a write through this address is what the frame then holds.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class LocalAddressSlot : BaseAddressSlot
    {
        private IVirtualStackFrame m_frame;
        private int m_localIdx;
        public LocalAddressSlot(IVirtualStackFrame frame, int localIdx, IHost host)
            : base(host)
        {
            m_frame = frame;
            m_localIdx = localIdx;
        }

        public override Type GetTypeX()
        {
            // The type is a by-ref of the local's current declared type in the frame.
            return m_frame.GetLocalType(m_localIdx).MakeByRefType();
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                // The frame is not exposed as a child, so this address does not report the frame
                // as something it references.
                return new Slot[0];
            }
        }

        public override void StoreIndirect(Slot value)
        {
            m_frame.SetLocalVariable(m_localIdx, value);
        }

        public override Slot LoadIndirect()
        {
            Slot slot = m_frame.GetLocalVariable(m_localIdx);
            return slot;
        }

        public override string ToString()
        {
            return "Address of local #" + m_localIdx + " in frame " + m_frame;
        }

        public override VirtualAddress GetVirtualAddress()
        {
            return m_frame.GetVAForLocal(m_localIdx);
        }
    }
}
