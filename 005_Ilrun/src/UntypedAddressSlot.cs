/*
 * Stands for an address viewed as an unmanaged integer or void pointer, wrapping a backing
 * DefaultSlot that holds the real target. Reads, stores and pointer conversions pass to the
 * backing slot. Dereferencing, or converting back to a typed pointer, asserts that the integer
 * type is wide enough for a native pointer. Pointer addition runs in byte units on the backing
 * slot and converts the result back to the same integer type, so arithmetic does not lose the link
 * to the target.
 */
using System;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class UntypedAddressSlot : DefaultSlot
    {
        /// <summary>
        /// The backing address; taken with an as-cast, so the caller must pass a DefaultSlot.
        /// </summary>
        private DefaultSlot m_addr;
        private Type m_type;
        /// <summary>
        /// Element kind of m_type, kept for the size and conversion checks.
        /// </summary>
        private CorElementType m_corType;

        internal UntypedAddressSlot(Slot pointer, CorElementType targetType)
            : base(pointer.Host)
        {
            m_addr = pointer as DefaultSlot;
            m_type = m_addr.Host.TypeUniverse.GetBuiltInType(targetType);
            m_corType = targetType;
        }

        internal UntypedAddressSlot(Slot pointer, Type type)
            : base(pointer.Host)
        {
            m_addr = pointer as DefaultSlot;
            m_type = type;
            // Derives the element kind from the type, so pointer and by-ref types end up with
            // their own kind.
            m_corType = Utility.GetRawElementType(m_type);
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            m_addr.GetBytes(buffer, bufferOffset, slotOffset, length);
        }

        public override String ToString()
        {
            return "Untyped Address: " + m_addr.ToString();
        }

        /// <summary>
        /// True when the integer is narrower than a native pointer, e.g. an I4 view on a 64-bit
        /// process (4 &lt; 8 bytes); pointer and by-ref types always count as full width.
        /// </summary>
        private bool IsTruncated()
        {
            int sz;
            if (m_type.IsPointer || m_type.IsByRef)
            {
                sz = IntPtr.Size;
            }
            else
            {
                sz = PrimitiveImpl.GetSize(m_corType);
            }

            return sz < IntPtr.Size;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_addr }; }
        }

        public override bool IsNull()
        {
            return m_addr.IsNull();
        }

        public override Slot LoadIndirect()
        {
            Assert.Verify(!IsTruncated(), "Attempt to dereference truncated pointer");
            return m_addr.LoadIndirect();
        }

        public override Slot LoadIndirect(Type expectedType)
        {
            // Unlike the untyped overload, no truncation assertion is made here.
            return m_addr.LoadIndirect(expectedType);
        }

        public override void StoreIndirect(Slot value)
        {
            Assert.Verify(!IsTruncated(), "Attempt to dereference truncated pointer");
            m_addr.StoreIndirect(value);
        }

        public override Slot GetField(FieldInfo field)
        {
            // Reading IntPtr's or UIntPtr's m_value field gives the address typed as void*, going
            // through the truncation check in ConvertToPointer.
            if (m_corType == CorElementType.I || m_corType == CorElementType.U)
            {
                if (String.Equals(field.Name, "m_value", StringComparison.Ordinal))
                {
                    Type voidPointerType = LmrPlumbing.GetTypeUniverseForType(field.DeclaringType).GetBuiltInType(CorElementType.Void).MakePointerType();
                    return ConvertToPointer(voidPointerType);
                }
            }
            return base.GetField(field);
        }

        public override Slot ConvertToInteger(CorElementType integerType)
        {
            // A backing slot without pointer-arithmetic semantics converts itself; otherwise the
            // address is kept and only the integer view changes.
            if (m_addr.UsesPointerArithmeticSemantics == false)
            {
                return m_addr.ConvertToInteger(integerType);
            }
            else
            {
                if (integerType == m_corType)
                {
                    return this;
                }
                else
                {
                    // Wraps the backing slot directly, not this wrapper, so nested wrappers do not
                    // build up.
                    return new UntypedAddressSlot(m_addr, integerType);
                }
            }
        }

        public override VirtualAddress GetVirtualAddress()
        {
            return m_addr.GetVirtualAddress();
        }

        public override Slot PointerAdd(int offset)
        {
            Slot backingSlotInPointerForm = m_addr;
            // The backing slot is viewed as byte* when it is not already a pointer, so that offset
            // counts bytes, e.g. +4 moves four bytes.
            if (!backingSlotInPointerForm.GetTypeX().IsPointer)
            {
                Type bytePointerType = TypeUniverse.GetBuiltInType(CorElementType.U1).MakePointerType();
                backingSlotInPointerForm = backingSlotInPointerForm.ConvertToPointer(bytePointerType);
            }

            DefaultSlot added = (DefaultSlot)backingSlotInPointerForm.PointerAdd(offset);
            if (added != null)
            {
                // The moved pointer is converted back to this slot's integer kind, keeping the
                // caller's view; a null result from PointerAdd is returned as null.
                return added.ConvertToInteger(m_corType);
            }

            return null;
        }

        protected internal override bool UsesPointerArithmeticSemantics
        {
            get { return true; }
        }

        public override Slot ConvertToPointer(Type pointerType)
        {
            Assert.Verify(!IsTruncated(), "Attempt to convert truncated pointer back to pointer");
            // A void* request keeps the untyped wrapper, returning this when it is already void*;
            // any typed pointer goes to the backing slot.
            if (DefaultHostUtility.IsVoidStar(pointerType))
            {
                if (DefaultHostUtility.IsVoidStar(m_type))
                {
                    return this;
                }
                return new UntypedAddressSlot(m_addr, pointerType);
            }
            return m_addr.ConvertToPointer(pointerType);
        }
    }
}
