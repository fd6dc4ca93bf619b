/*
 * Simulates a stackalloc buffer as a managed byte array owned by the slot, and hands out pointer
 * slots that index into it. Each pointer treats the buffer as an array of unsigned bytes whose
 * length is the byte count asked for, so element reads and writes go to single bytes of m_data.
 * Each pointer access first checks that the buffer is not disposed, and pointer arithmetic makes
 * new pointer slots over the same buffer.
 */
using System;
using System.Globalization;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;


namespace Ilrun
{
    class StackAllocSlot : DefaultSlot
    {
        /// <summary>
        /// The backing storage; its length is fixed at construction and is the element count
        /// pointers see.
        /// </summary>
        private byte[] m_data;
        private Type m_type;
        /// <summary>
        /// The frame that owns the allocation, kept with the slot.
        /// </summary>
        private IVirtualStackFrame m_frame;

        internal StackAllocSlot(int length, Type type, IVirtualStackFrame frame, IHost host)
            : base(host)
        {
            m_data = new byte[length];
            m_type = type;
            m_frame = frame;
        }

        internal bool IsDisposed
        {
            // stackalloc memory is on the stack and so we should never be reusing
            // the memory
            get { return false; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "StackAlloc: {{{0}}}", m_type);
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        internal void VerifyNotDisposed()
        {
            Assert.Verify(
                !IsDisposed,
                "Attempt to access stackalloc buffer that was allocated on a frame that has been destroyed");
        }

        public override Slot ConvertToPointer(Type pointerType)
        {
            // A new pointer starts at element 0 of the buffer, whatever pointer type is asked for.
            return new StackAllocPointerSlot(this, pointerType, 0);
        }

        private class StackAllocPointerSlot : ArrayElementPointerSlotBase
        {
            /// <summary>
            /// The element index is in bytes, and the sub-element byte offset passed to Init is
            /// always 0, since every element is one byte.
            /// </summary>
            internal StackAllocPointerSlot(StackAllocSlot parent, Type pointerType, int index)
                : base(parent.Host)
            {
                Init(pointerType, parent, index, 0);
            }

            protected override int GetBaseVirtualOffset()
            {
                return 0;
            }

            protected override IObjectLayout GetArrayElementLayout(Slot sArray)
            {
                (sArray as StackAllocSlot).VerifyNotDisposed();
                return new DefaultObjectLayout(GetArrayElementType(sArray));
            }

            protected override void SanityCheckArraySlot(Slot sArray)
            {
                (sArray as StackAllocSlot).VerifyNotDisposed();
            }

            protected override int GetArrayLength(Slot sArray)
            {
                StackAllocSlot sArrayComplex = sArray as StackAllocSlot;
                sArrayComplex.VerifyNotDisposed();

                // The length is the byte count given at allocation, e.g. a 16-byte stackalloc has
                // 16 addressable elements.
                return sArrayComplex.m_data.Length;
            }

            protected override Slot ConvertToPointer(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
            {
                StackAllocSlot sArrayComplex = sArray as StackAllocSlot;
                sArrayComplex.VerifyNotDisposed();

                // Pointer arithmetic creates a new pointer over the same buffer at the new element
                // offset, so both pointers share m_data.
                return new StackAllocPointerSlot(sArrayComplex, pointerType, elementOffset);
            }

            protected override Slot GetArrayElement(Slot sArray, int index)
            {
                StackAllocSlot sArrayComplex = sArray as StackAllocSlot;
                sArrayComplex.VerifyNotDisposed();

                // Each element reads as one byte wrapped as a primitive, so wider values are read
                // byte by byte.
                return Utility.GetSlotForPrimitive(
                    SlotFactory,
                    new PrimitiveValue(sArrayComplex.m_data[index]));
            }

            protected override void SetArrayElement(Slot sArray, int index, Slot value)
            {
                StackAllocSlot sArrayComplex = sArray as StackAllocSlot;
                sArrayComplex.VerifyNotDisposed();

                // The value's boxed primitive is unboxed straight to byte, so it must hold a byte;
                // only the low element at index is written.
                byte val = (byte)SlotDecoder.GetAsPrimitive(value).BoxedValue;
                sArrayComplex.m_data[index] = val;
            }

            protected override Type GetArrayElementType(Slot sArray)
            {
                (sArray as StackAllocSlot).VerifyNotDisposed();
                // The element type is fixed as U1, whatever pointer type the slot was created
                // with.
                return sArray.TypeUniverse.GetBuiltInType(CorElementType.U1);
            }
        }
    }
}
