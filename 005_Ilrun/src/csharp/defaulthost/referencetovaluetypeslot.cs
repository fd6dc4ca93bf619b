namespace Ilrun
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using MSR.CCI.RuntimeHelpers;
    using Microsoft.VisualStudio.Debugger.Metadata;

    /// <summary>
    /// Every managed slot has the ability to be boxed via marshaling to an object type,
    /// by calling TryAutoMarshal. So slot.TryAutoMarshal(object) means 'slot' is a value
    /// type and we want to create a boxed copy of it.
    /// 
    /// This class implements boxing (indirectly) by defining a class 'X' which represents
    /// a reference to slot 'slot': in this representation, X is a ref (e.g. an object) and
    /// slot is the 'object'. Thus dereferencing X (via LoadObject) returns slot.MakeValueTypeCopy().
    ///
    /// 'X' is used by the code that handles method parameters of unknown type ('object').
    /// </summary>
    internal class ReferenceToValueTypeSlot : DefaultSlot
    {
        Slot m_slot;
        bool m_fBox;

        internal ReferenceToValueTypeSlot(Slot slot) : base(slot.Host)
        {
            // A boxed slot is stored unboxed, and m_fBox records that it came boxed so
            // TryAutoMarshal can box it again.
            if (slot.IsBox)
            {
                m_fBox = true;
                m_slot = slot.GetUnboxValue();
            }
            else
            {
                m_slot = slot;
            }
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Assumes the referenced slot is a DefaultSlot. Any other kind throws
            // InvalidCastException.
            return ((DefaultSlot)m_slot).TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[1] { m_slot }; }
        }

        internal override Slot TryAutoMarshal(Microsoft.VisualStudio.Debugger.Metadata.Type expected)
        {
            // The value is boxed again only when it came in boxed and the target is a reference
            // type, meaning not a value type, pointer or by-ref.
            if (m_fBox && !expected.IsValueType && !expected.IsPointer && !expected.IsByRef)
            {
                return Utility.Box(null, m_slot);
            }

            return base.TryAutoMarshal(expected);
        }

        public override Slot LoadIndirect()
        {
            return m_slot;
        }

        public override void StoreIndirect(Slot value)
        {
            // Copies the fields into the existing value rather than swapping in a new slot, so
            // every holder of m_slot sees the store.
            DefaultHostUtility.DeepCopyFieldsOfValueType(value, m_slot);
        }

        public override Slot GetField(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            return m_slot.GetField(field);
        }

        public override void SetField(Slot value, Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            m_slot.SetField(value, field);
        }

        public override Slot GetFieldAddress(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            return m_slot.GetFieldAddress(field);
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeX()
        {
            // Reports a by-ref type over the referenced value's type, e.g. System.Int32 becomes
            // System.Int32&.
            return m_slot.GetTypeX().MakeByRefType();
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}&: ({1})", m_slot.GetTypeX(), m_slot);
        }
        public override Slot MakeValueTypeCopy()
        {
            return m_slot.MakeValueTypeCopy();
        }
        public override IObjectLayout GetObjectLayout()
        {
            return m_slot.GetObjectLayout();
        }
        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            m_slot.GetBytes(buffer, bufferOffset, slotOffset, length);
        }
        public override VirtualAddress GetVirtualAddress()
        {
            return m_slot.GetVirtualAddress();
        }
    }
}
