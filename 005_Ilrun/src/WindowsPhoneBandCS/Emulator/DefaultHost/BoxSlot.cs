/*
 * Wraps another slot as a boxed value. Field reads and writes go straight to the wrapped slot, so
 * changes made through the box alter it. The box reports the wrapped slot's type and hands the
 * same slot out on unbox.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal class BoxSlot : DefaultSlot
    {
        Slot m_slot;

        public BoxSlot(Slot value) : base(value.Host)
        {
            m_slot = value;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                // A new one-element array is built on each read, so callers can't change the box's
                // contents through it.
                return new Slot[] { m_slot };
            }
        }

        public override string ToString()
        {
            return "Box:" + m_slot.ToString();
        }

        public override bool IsBox
        {
            get
            {
                return true;
            }
        }

        public override Slot GetField(FieldInfo field)
        {
            return m_slot.GetField(field);
        }

        public override void SetField(Slot value, Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            m_slot.SetField(value, field);
        }

        public override Slot GetUnboxValue()
        {
            return m_slot;
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeX()
        {
            return m_slot.GetTypeX();
        }
    }
}
