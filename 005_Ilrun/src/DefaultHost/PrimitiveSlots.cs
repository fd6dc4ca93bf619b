/*
 * Models addresses into interpreter arrays. ArrayElementAddressSlot is a managed reference to one
 * element: its loads and stores go straight to the array slot by index, with byte-level fast paths
 * when the array is a PrimitiveArraySlotBase. ArrayElementPointerSlotBase is an unmanaged pointer
 * that records an element index plus a byte offset inside that element. A pointer of one type can
 * therefore walk an array of another by reassembling or splitting element bytes.
 * ArrayElementPointerSlot supplies its array operations from the Slot methods. An address slot
 * converts into such a pointer at byte offset 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;

namespace Ilrun
{
    using Common;
    using System.Runtime.CompilerServices;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
    using TargetSignedPointer = System.Int64;
    using TargetUnsignedPointer = System.UInt64;
    using PatternGroup = System.UInt32;
    using BitOffset = System.Int64;
    using TargetCodePointer = System.Int64;
    using TargetRawDataPointer = System.Int64;

    #region ArrayElementAddressSlot
    internal class ArrayElementAddressSlot : BaseAddressSlot
    {
        Slot m_arraySlot;
        int m_index;

        public ArrayElementAddressSlot(Slot arraySlot, int index)
            : base(arraySlot.Host)
        {
            ((DefaultSlot)arraySlot).AssertValid();
            m_arraySlot = arraySlot;
            m_index = index;
        }

        /// <summary>
        /// Reports the array as its only child, so anything walking ChildSlots from this address
        /// reaches the array.
        /// </summary>
        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_arraySlot }; }
        }

        public override Type GetTypeX()
        {
            // A by-ref of the array's element type, for example int& for an int[].
            return m_arraySlot.GetTypeX().GetElementType().MakeByRefType();
        }

        public override Slot LoadIndirect()
        {
            return m_arraySlot.GetElement(m_index);
        }

        public override void StoreIndirect(Slot value)
        {
            m_arraySlot.StoreElement(m_index, value);
        }

        public override Slot ConvertToPointer(Type pointerType)
        {
            return new ArrayElementPointerSlot(pointerType, m_arraySlot, m_index, 0);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Address of element {0} in {1}", m_index, m_arraySlot);
        }

        /// <summary>
        /// For a primitive array, bytes are read directly from byte m_index * elementSize +
        /// slotOffset; element 3 of an int[] with slotOffset 1 starts at byte 13. A non-primitive
        /// array, or a false result from TryBulkReadBytes, falls back to the base implementation.
        /// </summary>
        public override void BulkLoadIndirect(int slotOffset, byte[] data, int offset, int length)
        {
            var arraySlot = m_arraySlot as PrimitiveArraySlotBase;
            if (arraySlot != null)
            {
                var elementSize = m_arraySlot.GetArrayElementLayout().ObjectSize;
                if (arraySlot.TryBulkReadBytes(data, offset, m_index * elementSize + slotOffset, length))
                    return;
            }
            base.BulkLoadIndirect(slotOffset, data, offset, length);
        }

        public override VirtualAddress GetVirtualAddress()
        {
            VirtualAddress arrayAddress = m_arraySlot.GetVirtualAddress();
            int elementSize;
            // Value-type elements use their layout size, and reference elements use one pointer's
            // size. For element 3 of an int[] the offset is 8 + 4 * 3 = 20 bytes past the array's
            // own address, in the same domain.
            if (m_arraySlot.GetTypeX().GetElementType().IsValueType)
                elementSize = m_arraySlot.GetArrayElementLayout().ObjectSize;
            else
                elementSize = IntPtr.Size;
            int calculatedOffset = 8 + (elementSize * m_index);

            return new VirtualAddress(arrayAddress.Domain, arrayAddress.Offset + calculatedOffset);
        }

        public override void BulkStoreIndirect(byte[] data, int offset, int length)
        {
            var arraySlot = m_arraySlot as PrimitiveArraySlotBase;
            // Passes the element index m_index, not a byte offset, to TryBulkCopy; a non-primitive
            // array or a false result falls back to the base store.
            if (arraySlot != null && arraySlot.TryBulkCopy(data, offset, m_index, length))
                return;
            base.BulkStoreIndirect(data, offset, length);
        }
    }
    #endregion // ArrayElementAddressSlot

    #region ArrayElementPointerSlot
    /// <summary>
    /// Pointer over a plain Slot array: each abstract hook forwards to the matching Slot method,
    /// and the array slot is accepted without checks.
    /// </summary>
    internal class ArrayElementPointerSlot : ArrayElementPointerSlotBase
    {
        public ArrayElementPointerSlot(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
            : base(sArray.Host)
        {
            Init(pointerType, sArray, elementOffset, byteOffset);
        }

        protected override int GetBaseVirtualOffset()
        {
            // Matches the 8 that ArrayElementAddressSlot adds, so with byte offset 0 and a
            // value-type element both slot kinds give the same virtual address.
            return 8;
        }

        protected override IObjectLayout GetArrayElementLayout(Slot sArray)
        {
            return sArray.GetArrayElementLayout();
        }

        #region PointerSlot Member Methods
        protected override void SanityCheckArraySlot(Slot sArray)
        {
        }

        protected override Slot ConvertToPointer(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
        {
            return new ArrayElementPointerSlot(pointerType, sArray, elementOffset, byteOffset);
        }

        protected override Slot GetArrayElement(Slot sArray, int index)
        {
            return sArray.GetElement(index);
        }

        protected override void SetArrayElement(Slot sArray, int index, Slot value)
        {
            sArray.StoreElement(index, value);
        }

        protected override Type GetArrayElementType(Slot sArray)
        {
            return sArray.GetTypeX().GetElementType();
        }

        protected override int GetArrayLength(Slot sArray)
        {
            return sArray.GetArrayLength();
        }
        #endregion
    }
    #endregion // ArrayElementPointerSlot

    #region ArrayElementPointerSlotBase
    /// <summary>
    /// Subclasses must call Init from their constructor; every field is assigned there and nowhere
    /// else.
    /// </summary>
    internal abstract class ArrayElementPointerSlotBase : BaseAddressSlot
    {
        Slot m_array; // Array we are referring to an element of
        int m_elementOffset; // Which element within the array that we are referring to
        int m_byteOffset; // Byte offset within that element (for casts to types of sizes smaller than the array element's size)
        Type m_type; // pointer type

        protected abstract void SanityCheckArraySlot(Slot sArray);
        protected abstract int GetArrayLength(Slot sArray);
        protected abstract Slot ConvertToPointer(Type pointerType, Slot sArray, int elementOffset, int byteOffset);
        protected abstract Slot GetArrayElement(Slot sArray, int index);
        protected abstract void SetArrayElement(Slot sArray, int index, Slot value);
        protected abstract Type GetArrayElementType(Slot sArray);
        protected abstract IObjectLayout GetArrayElementLayout(Slot sArray);
        protected abstract int GetBaseVirtualOffset();

        protected ArrayElementPointerSlotBase(IHost host)
            : base(host)
        { }

        /// <summary>
        /// Fields are stored before SanityCheckArraySlot runs, so a check that inspects this object
        /// sees them set.
        /// </summary>
        protected void Init(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
        {
            m_array = sArray;
            m_type = pointerType;
            m_elementOffset = elementOffset;
            m_byteOffset = byteOffset;
            SanityCheckArraySlot(sArray);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_array }; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Pointer to element {0} in {1}", m_elementOffset, m_array);
        }

        /// <summary>
        /// Casting to void* gives an UntypedAddressSlot wrapping this pointer. Any other pointer
        /// type keeps the same element and byte position and changes only the type, which decides
        /// how many bytes LoadIndirect reads.
        /// </summary>
        public override Slot ConvertToPointer(Type pointerType)
        {
            var targetElementType = pointerType.GetElementType();
            if (targetElementType.GetRawElementType() == CorElementType.ELEMENT_TYPE_VOID)
                return new UntypedAddressSlot(this, pointerType);

            return ConvertToPointer(pointerType, m_array, m_elementOffset, m_byteOffset);
        }

        public override VirtualAddress GetVirtualAddress()
        {
            VirtualAddress arrayAddress = m_array.GetVirtualAddress();
            // With ArrayElementPointerSlot's base of 8, element size 4, element 3 and byte offset
            // 2, the result is 8 + 12 + 2 = 22 bytes past the array's address.
            int calculatedOffset = GetBaseVirtualOffset() + ArrayElementSize * m_elementOffset + m_byteOffset;

            return new VirtualAddress(arrayAddress.Domain, arrayAddress.Offset + calculatedOffset);
        }

        public override Slot LoadIndirect()
        {
            byte[] allBytes = GetBytes();
            // Reads as many bytes as the pointed-to type needs, possibly spanning several
            // elements, then rebuilds a value of that type from them.
            return DefaultHostUtility.GetValueTypeSlotFromBytes(SlotFactory, m_type.GetElementType(), allBytes, 0, allBytes.Length);
        }

        /// <summary>
        /// Checks the first and last array element a read or write will touch. With element size 4,
        /// byte offset 2 and an 8-byte value, the last is element + (2 + 8 - 1) / 4 = element + 2.
        /// Either element outside 0..length-1 fails Assert.Verify.
        /// </summary>
        private void CheckBounds()
        {
            Assert.Verify(m_elementOffset >= 0 && m_elementOffset < GetArrayLength(m_array), "Attempt to dereference buffer-overflowed pointer");
            int valueSize = DefaultHostUtility.GetSizeOfType(DefaultHost, m_type.GetElementType());
            int elementSize = ArrayElementSize;
            int lastElementOffset = (m_elementOffset + (m_byteOffset + valueSize - 1) / elementSize);
            Assert.Verify(lastElementOffset >= 0 && lastElementOffset < GetArrayLength(m_array), "Attempt to dereference buffer-overflowed pointer");
        }

        private int ArrayElementSize
        {
            get
            {
                return GetArrayElementLayout(m_array).ObjectSize;
            }
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            // Serialises the pointer itself, not the data it points to: the bytes are those of the
            // virtual address offset, starting at slotOffset.
            Array.Copy(BitConverter.GetBytes(GetVirtualAddress().Offset), slotOffset, buffer, bufferOffset, length);
        }

        /// <summary>
        /// Walks this pointer in steps of the pointee size, reading each step through PointerAdd
        /// and the bounds-checked GetBytes. The buffer length is the array's element count, and the
        /// loop runs count / size times.
        /// </summary>
        public byte[] GetAllBytes()
        {
            byte[] allBytes = new byte[GetArrayLength(m_array)];
            int size = DefaultHostUtility.GetSizeOfType(DefaultHost, m_type.GetElementType());
            for (int i = 0; i < allBytes.Length / size; i++)
            {
                Array.Copy(((ArrayElementPointerSlotBase)PointerAdd(i * size)).GetBytes(), 0, allBytes, i * size, size);
            }
            return allBytes;
        }

        public void SetAllBytes(byte[] source)
        {
            // source.Length must equal the array's element count, otherwise ArgumentException is
            // thrown before anything is written.
            if (source.Length != GetArrayLength(m_array))
            {
                throw new ArgumentException("The source array is not the same size as the target array.");
            }
            int size = DefaultHostUtility.GetSizeOfType(DefaultHost, m_type.GetElementType());
            byte[] buffer = new byte[size];
            for (int i = 0; i < source.Length / size; i++)
            {
                Array.Copy(source, i * size, buffer, 0, size);
                ((ArrayElementPointerSlotBase)PointerAdd(i * size)).SetBytes(buffer);
            }
        }

        private byte[] GetBytes()
        {
            CheckBounds();
            int valueSize = DefaultHostUtility.GetSizeOfType(DefaultHost, m_type.GetElementType());
            byte[] bytes = new byte[valueSize];
            int elementSize = ArrayElementSize;
            // i counts bytes filled and j counts elements visited. For value size 8, element size
            // 4 and byte offset 2, element 0 gives its bytes 2..3, element 1 gives all 4, and
            // element 2 gives only the 2 still missing. Each element is read whole by
            // GetBytesFromValueType and then sliced.
            for (int i = 0, j = 0; i < valueSize; j++)
            {
                Slot elementSlot = GetArrayElement(m_array, m_elementOffset + j);
                int elementLength = elementSize;
                int elementOffset = 0;
                if (j == 0)
                {
                    elementOffset += m_byteOffset;
                    elementLength -= m_byteOffset;
                }
                if (elementLength > bytes.Length - i)
                    elementLength = bytes.Length - i;
                byte[] elementBytes = new byte[elementSize];
                elementSlot.GetBytesFromValueType(elementBytes, 0, elementBytes.Length);
                Array.Copy(elementBytes, elementOffset, bytes, i, elementLength);
                i += elementLength;
            }
            return bytes;
        }

        private void SetBytes(byte[] bytes)
        {
            CheckBounds();
            int valueSize = DefaultHostUtility.GetSizeOfType(DefaultHost, m_type.GetElementType());
            Type elementType = GetArrayElementType(m_array);
            int elementSize = ArrayElementSize;
            for (int i = 0, j = 0; i < valueSize; j++)
            {
                // Polls for a cancelled or timed-out evaluation while writing, throwing
                // VilTimeoutException so a long store can be abandoned.
                if ((j & 0x3ff) != 0 && Host.IsEvaluationCanceledOrTimedOut())
                {
                    throw new VilTimeoutException();
                }
                int elementDataLength = elementSize;
                byte[] elementData;
                // A first element entered part-way keeps its bytes below m_byteOffset: its current
                // bytes are read and only the tail is overwritten. Copying from index 0 of bytes
                // matches i, which is still 0 when j is 0.
                if (j == 0 && m_byteOffset != 0)
                {
                    elementDataLength -= m_byteOffset;
                    elementDataLength = Math.Min(elementDataLength, bytes.Length - i);
                    elementData = GetArrayElement(m_array, m_elementOffset + j).GetBytesForPrimitiveSlot();
                    Array.Copy(bytes, 0, elementData, m_byteOffset, elementDataLength);
                }
                else
                {
                    // Other elements are built in a fresh element-sized buffer filled with up to
                    // elementSize bytes of the source.
                    elementDataLength = Math.Min(elementDataLength, bytes.Length - i);
                    elementData = new byte[elementSize];
                    Array.Copy(bytes, i, elementData, 0, elementDataLength);
                } 
                // Each element's bytes become a primitive slot of the array's element type before
                // storing, so the array keeps its own element type whatever the pointer type is.
                var slot = Utility.GetPrimitiveSlotFromBytes(
                    SlotFactory, elementType, elementData);
                SetArrayElement(m_array, (int)(m_elementOffset + j), slot);
                i += elementDataLength;
            }
        }

        public override void StoreIndirect(Slot value)
        {
            // The value is taken as raw primitive bytes and spread over the touched elements by
            // SetBytes.
            byte[] allBytes = value.GetBytesForPrimitiveSlot();
            SetBytes(allBytes);
        }

        public override Slot PointerAdd(int offset)
        {
            // Arithmetic is in bytes and is renormalised so the byte offset stays within
            // 0..elementSize-1. With element size 4, byte offset 2 plus 7 gives 9, which is two
            // elements on at byte 1. Byte offset 0 minus 3 gives -3, so (3 + 3) / 4 = 1 element
            // back and ((-3 % 4) + 4) % 4 = 1, which is byte 1 of the previous element.
            int byteOffset = m_byteOffset + offset;
            int elementOffset = m_elementOffset;
            int elementSize = ArrayElementSize;
            if (byteOffset >= elementSize)
            {
                elementOffset += byteOffset / elementSize;
                byteOffset = byteOffset % elementSize;
            }
            else if (byteOffset < 0)
            {
                elementOffset -= ((-byteOffset) + elementSize - 1) / elementSize;
                byteOffset = ((byteOffset % elementSize) + elementSize) % elementSize;
            }
            // Returns a new pointer of the same type and leaves this one unchanged.
            return ConvertToPointer(m_type, m_array, elementOffset, byteOffset);
        }

        protected internal override bool UsesPointerArithmeticSemantics
        {
            get { return true; }
        }
    }
    #endregion // ArrayElementPointerSlotBase
}
