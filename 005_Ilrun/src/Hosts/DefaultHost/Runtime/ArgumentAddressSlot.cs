/*
 * Models a managed pointer to one argument of a virtual stack frame. The byref type, loads, stores
 * and the virtual address are each worked out on demand from the frame and the argument index. The
 * slot keeps no copy of the value, so a load after a store through another path sees the frame's
 * current argument.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using MetadataType = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{

    internal class ArgumentAddressSlot : BaseAddressSlot
    {
        private IVirtualStackFrame m_frame;
        private int m_argIdx;

        public ArgumentAddressSlot(IVirtualStackFrame frame, int argIdx, IHost host)
            : base(host)
        {
            m_frame = frame;
            m_argIdx = argIdx;
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get
            {
                // A new empty array is returned on each access, since the slot owns no child
                // slots.
                return new Slot[0];
            }
        }

        public override MetadataType GetTypeX()
        {
            // The byref type is built from the frame's current argument type each time, e.g. an
            // Int32 argument gives Int32&.
            return m_frame.GetArgType(m_argIdx).MakeByRefType();
        }

        public override void StoreIndirect(Slot value)
        {
            m_frame.SetArgument(m_argIdx, value);
        }

        public override Slot LoadIndirect()
        {
            return m_frame.GetArgument(m_argIdx);
        }

        public override string ToString()
        {
            return "Address of arg #" + m_argIdx + " in frame " + m_frame;
        }

        public override VirtualAddress GetVirtualAddress()
        {
            return m_frame.GetVAForArg(m_argIdx);
        }
    }
}
