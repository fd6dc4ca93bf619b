/*
 * Stands for the address of a static field, as made by taking a static field's address in IL. It
 * holds no value of its own: each load and store goes to the host's static field read or write for
 * the field, with the virtual machine passed along, so it always sees the current value. Its type
 * is a by-ref to the field's type.
 */
using System;
using System.Globalization;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;


namespace Ilrun
{
    internal class StaticFieldAddressSlot : BaseAddressSlot
    {
        private VirtualMachine m_vm;
        private FieldInfo m_field;

        public StaticFieldAddressSlot(VirtualMachine vm, FieldInfo field)
            : base(vm.Host)
        {
            m_vm = vm;
            m_field = field;
        }

        public override Type GetTypeX()
        {
            // A field of type int reports int&, matching how a managed reference to the field is
            // typed.
            return m_field.FieldType.MakeByRefType();
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Address of static field {0}.{1}", m_field.DeclaringType, m_field.Name);
        }

        public override Slot LoadIndirect()
        {
            // Reads through the host each time, so no value is cached in the slot.
            return m_vm.Host.ReadStaticField(m_field, m_vm);
        }

        public override void StoreIndirect(Slot value)
        {
            m_vm.Host.WriteStaticField(m_field, value, m_vm);
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }
    }
}
