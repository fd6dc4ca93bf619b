using System;
using System.Linq;
using System.Reflection.Adds;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>
    /// A debuggee value: a location of the interpreter (an address slot: a variable, a field, an array element) seen
    /// either as the value it holds, or, for a reference, as the heap object it refers to (<c>isObject</c>).
    /// </summary>
    class CorValue : ICorReferenceValue, ICorBoxValue, ICorArrayValue, ICorStringValue
    {
        internal const HResult CORDBG_E_BAD_REFERENCE_VALUE = unchecked((HResult)0x80131305);

        private readonly Slot m_location;
        private readonly bool m_isObject;

        internal CorValue(Slot location, bool isObject)
        {
            m_location = location;
            m_isObject = isObject;
        }

        /// <summary>A value of the interpreter held in a location of its own: a heap object is seen as the object.</summary>
        internal static CorValue ForSlot(Slot value)
        {
            var location = new PlaceholderSlot(value.GetTypeX(), value, false);
            return new CorValue(location, value.IsBox || (!value.IsValueType && !value.IsNull()));
        }

        /// <summary>The address slot of the location.</summary>
        internal Slot Location
        {
            get { return m_location; }
        }

        /// <summary>What the location holds.</summary>
        internal Slot Content
        {
            get { return m_location.LoadIndirect(); }
        }

        private Microsoft.VisualStudio.Debugger.Metadata.Type StaticType
        {
            get { return m_location.GetTypeX().GetElementType(); }
        }

        private bool IsReference
        {
            get { return !m_isObject && (!StaticType.IsValueType || StaticType.IsPointer); }
        }

        public ulong Address
        {
            get { return AppDomain.GetAddress(m_isObject ? Content : m_location); }
        }

        public CorAppDomain AppDomain
        {
            get { return CorDebugUtility.GetAppDomainForSlot(m_location); }
        }

        public int Size
        {
            get
            {
                if (IsReference)
                    return IntPtr.Size;
                if (CastToStringValue() != null)
                    return Length * 2;
                if (CastToArrayValue() != null)
                    return Count * DefaultHostUtility.GetSizeOfType((DefaultHost)m_location.Host, LmrType.GetElementType());
                return DefaultHostUtility.GetSizeOfType((DefaultHost)m_location.Host, LmrType);
            }
        }

        public CorElementType Type
        {
            get { return LmrType.GetRawElementType(); }
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type LmrType
        {
            get { return m_isObject ? Content.GetTypeX() : StaticType; }
        }

        public ICorObjectValue CastToObjectValue()
        {
            bool isObject = m_isObject && !LmrType.IsArray && CastToStringValue() == null && !Content.IsBox;
            bool isStruct = !m_isObject && StaticType.IsValueType && !StaticType.IsPrimitive && !StaticType.IsEnum && !StaticType.IsPointer;
            return isObject || isStruct ? new CorObjectValue(this) : null;
        }

        public ICorValue CastToGenericValue()
        {
            return !m_isObject && StaticType.IsValueType ? this : null;
        }

        public ICorValue CastToHeapValue()
        {
            return m_isObject ? this : null;
        }

        public ICorArrayValue CastToArrayValue()
        {
            return m_isObject && LmrType.IsArray ? this : null;
        }

        public ICorBoxValue CastToBoxValue()
        {
            return m_isObject && Content.IsBox ? this : null;
        }

        public ICorReferenceValue CastToReferenceValue()
        {
            return IsReference ? this : null;
        }

        public ICorStringValue CastToStringValue()
        {
            return m_isObject && Utility.IsBuiltInType(LmrType, CorElementType.ELEMENT_TYPE_STRING) ? this : null;
        }

        /// <summary>The interpreter holds no GC handles of the debuggee: no value is a handle.</summary>
        public ICorHandleValue CastToHandleValue()
        {
            return null;
        }

        public HResult TryDereference(out ICorValue value)
        {
            if (Content.IsNull())
            {
                value = null;
                return CORDBG_E_BAD_REFERENCE_VALUE;
            }
            value = new CorValue(m_location, true);
            return HResult.S_OK;
        }

        public ICorValue GetObject()
        {
            Slot boxed = Content.GetUnboxValue();
            return new CorValue(new PlaceholderSlot(boxed.GetTypeX(), boxed, false), false);
        }

        public int Count
        {
            get { return Content.GetArrayLength(); }
        }

        public int Rank
        {
            get { return LmrType.GetArrayRank(); }
        }

        public bool HasBaseIndicies
        {
            get { return BaseIndicies.Any(index => index != 0); }
        }

        public int[] BaseIndicies
        {
            get { return Content.GetLowerBounds(); }
        }

        public void GetDimensions(uint cdim, uint[] dims)
        {
            int[] dimensions = Content.GetDimensions();
            for (int i = 0; i < cdim && i < dimensions.Length; i++)
                dims[i] = (uint)dimensions[i];
        }

        public ICorValue GetElement(int[] indices)
        {
            return new CorValue(Content.GetElementAddress(indices), false);
        }

        public ICorValue GetElementAtPosition(int position)
        {
            return GetElement(CorDebugUtility.GetIndicesFromPosition(Content, position));
        }

        public int Length
        {
            get { return Content.GetString().Length; }
        }

        public void GetString(uint cchString, out uint pcchString, char[] str)
        {
            string value = Content.GetString();
            int count = Math.Min(value.Length, (int)cchString);
            if (str != null)
                value.CopyTo(0, str, 0, Math.Min(count, str.Length));
            pcchString = (uint)value.Length;
        }
    }
}
