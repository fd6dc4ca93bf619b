/*
 * Represents the address of a field inside an owner slot. The slot holds no copy of the field's
 * value. Every load and store goes to the owner's GetField or SetField when it is called, so a
 * write through this address changes the owner, and later reads of the owner see it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class FieldAddressSlot : BaseAddressSlot
    {
        private Slot m_owner;
        private FieldInfo m_field;

        public FieldAddressSlot(Slot owner, FieldInfo field)
            : base(owner.Host)
        {
            m_owner = owner;
            m_field = field;
        }

        public override Type GetTypeX()
        {
            // The reported type is a by-ref of the field's declared type, so an int field gives
            // int&.
            return m_field.FieldType.MakeByRefType();
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                // The owner is exposed as the only child because the address keeps it reachable.
                return new Slot[] { m_owner };
            }
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Address of field {0} in ({1})", m_field.Name, m_owner);
        }

        public override void StoreIndirect(Slot value)
        {
            m_owner.SetField(value, m_field);
        }

        public override Slot LoadIndirect()
        {
            Slot slot = m_owner.GetField(m_field);
            return slot;
        }
    }
}
