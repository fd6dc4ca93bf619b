/*
 * Simulates a char pointer into a string as an array of 16-bit elements. The string's chars sit
 * after a prefix of offsetToStringData bytes, followed by a terminating NUL that is always
 * reported whether or not it exists. A pointer's position is kept as an element index plus a
 * leftover byte, which pointer arithmetic folds back into a byte offset. Reads inside the prefix
 * fail an assertion; writes always do, since strings are not modified through pointers.
 */
using System;
using System.Globalization;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class StringPointerSlot : ArrayElementPointerSlotBase
    {
        /// <summary>
        /// Size in bytes of the prefix before the first char; it is halved to count elements, since
        /// each char is two bytes.
        /// </summary>
        protected int m_offsetToStringData;

        internal StringPointerSlot(Type pointerType, Slot sString, int offsetInBytes, int offsetToStringData)
            : base(sString.Host)
        {
            m_offsetToStringData = offsetToStringData;
            // Splits the byte offset into a char index and a leftover byte, e.g. 13 bytes gives
            // element 6 and byte 1.
            Init(pointerType, sString, offsetInBytes / 2, (offsetInBytes % 2));
        }

        protected int OffsetToStringData
        {
            get { return m_offsetToStringData; }
        }

        public override string ToString()
        {
            string sBoxedValue = null;
            // Uses only the first child slot, the pointed-to string, for display.
            foreach (Slot s in ChildSlots)
            {
                sBoxedValue = SlotDecoder.GetAsString(s);
                break;
            }

            sBoxedValue = sBoxedValue == null ? "null" : "\"" + sBoxedValue + "\"";

            return String.Format(CultureInfo.InvariantCulture, "System.String*: {0}", sBoxedValue);
        }

        protected override int GetBaseVirtualOffset()
        {
            return 0;
        }

        protected override void SanityCheckArraySlot(Slot sArray)
        {
        }

        protected override int GetArrayLength(Slot sArray)
        {
            // +1 for the null terminating character that "pretends" to be there
            // /2 for 16-bit chars
            return (m_offsetToStringData / 2) + (SlotDecoder.GetAsString(sArray).Length + 1);
        }

        protected override IObjectLayout GetArrayElementLayout(Slot sArray)
        {
            return new PrimitiveValueLayout(sizeof(char));
        }

        protected override Slot ConvertToPointer(Type pointerType, Slot sArray, int elementOffset, int byteOffset)
        {
            // Turns element and byte back into one byte offset, so element 7, byte 1 becomes 15
            // and the constructor splits it again.
            return new StringPointerSlot(
                pointerType,
                sArray,
                (elementOffset * 2) + byteOffset /* convert from element offset to byte offset */,
                m_offsetToStringData);
        }

        protected override Slot GetArrayElement(Slot sArray, int index)
        {
            string str = SlotDecoder.GetAsString(sArray);
            // Removes the prefix: with a 12-byte prefix, index 6 is the string's first char.
            int strIndex = index - (m_offsetToStringData / 2);
            if (strIndex >= 0 && strIndex < str.Length)
            {
                return Utility.GetSlotForObject(SlotFactory, str[index - (m_offsetToStringData / 2)]);
            }
            else if (strIndex == str.Length)
            {
                // The index one past the last char reads as the NUL terminator.
                return Utility.GetSlotForObject(SlotFactory, '\0');
            }
            else if (strIndex >= 0 && strIndex < GetArrayLength(sArray))
            {
                // Any other index still below the reported length also reads as NUL.
                return Utility.GetSlotForObject(SlotFactory, '\0');
            }
            else
            {
                // Indices inside the prefix, or past the reported length, reach this branch.
                Assert.Verify(false, "Buffer overflow on string pointer");
                return null;
            }
        }

        protected override void SetArrayElement(Slot sArray, int index, Slot value)
        {
            Assert.Verify(false, "Strings are immutable; cannot modify strings with pointers");
        }

        protected override Type GetArrayElementType(Slot sArray)
        {
            return sArray.TypeUniverse.GetBuiltInType(CorElementType.Char);
        }
    }
}
