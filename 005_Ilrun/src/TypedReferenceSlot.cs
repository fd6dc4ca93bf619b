/*
 * Models TypedReference values and a pointer to one on the stack. A typed reference wraps the slot
 * it refers to, plus the referred-to type, and has the built-in TypedByRef type. The
 * GetPointerOnStack call gives a native-int slot that wraps it, so code holding that pointer can
 * still get back to the reference. Both keep their wrapped slot as a child so it stays reachable.
 */
using System;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class TypedReferenceSlot : DefaultSlot
    {
        private Slot m_slot;
        private Type m_type;
        /// <summary>
        /// The type of the referred-to value, passed along when the reference is copied.
        /// </summary>
        private Type m_refType;

        internal TypedReferenceSlot(Slot slot, Type refType)
            : base(slot.Host)
        {
            m_slot = slot;
            m_refType = refType;
            m_type = slot.TypeUniverse.GetBuiltInType(CorElementType.TypedByRef);
        }

        internal Slot RefSlot
        {
            // The slot the reference points at; copies share it rather than cloning it.
            get { return m_slot; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_slot }; }
        }

        public override bool IsNull()
        {
            // A typed reference is a value type, so it is never null even if the slot it points at
            // holds null.
            return false;
        }

        public override string ToString()
        {
            return "Typed reference: " + m_slot.ToString();
        }

        public override Slot MakeValueTypeCopy()
        {
            return new TypedReferenceSlot(m_slot, m_refType);
        }

        internal override Slot TryExecute(
            VirtualMachine virtualMachine,
            MethodBase method,
            CallArgs callArguments,
            out bool useInterpreter)
        {
            // Only GetPointerOnStack is answered here; every other call goes to the base class.
            if (method.Name.Equals("GetPointerOnStack"))
            {
                useInterpreter = false;
                return new TypedReferencePointerOnStackSlot(this);
            }
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }

    internal class TypedReferencePointerOnStackSlot : DefaultSlot
    {
        private TypedReferenceSlot m_slot;
        private Type m_type;

        internal TypedReferencePointerOnStackSlot(TypedReferenceSlot slot)
            : base(slot.Host)
        {
            m_slot = slot;
            m_type = slot.TypeUniverse.GetBuiltInType(CorElementType.I);
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_slot }; }
        }

        internal TypedReferenceSlot TypedReference
        {
            get { return m_slot; }
        }
    }
}
