/*
 * Wraps a heap object that also supports generic byte access, combining AbstractObjectHeapValue
 * with ICorDebugGenericValue. Every member goes to one FakeValueWrapperImpl. GetValue and SetValue
 * copy raw bytes through the memory manager, field reads use its GetFieldValue, and Size, Slot and
 * TypeX come from the underlying value. ComObjectGenericHeapValueWrapper derives from this class
 * and uses the protected helper.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class GenericHeapObjectValueWrapper : AbstractObjectHeapValue, ICorDebugGenericValue, ICorDebugValue
    {
        protected FakeValueWrapperImpl m_helper;

        internal GenericHeapObjectValueWrapper(ICorValue value, FakeProcess process) : base(process, value.Address, value.AppDomain)
        {
            this.m_helper = new FakeValueWrapperImpl(value, process);
            m_helper.TypeX.Name.Equals("Mscorlib_CollectionDebugView`1");
        }

        public override int Size
        {
            get
            {
                return m_helper.Size;
            }
        }

        public void GetValue(IntPtr pTo)
        {
            m_helper.GetValue(pTo);
        }

        public void SetValue(IntPtr pFrom)
        {
            m_helper.SetValue(pFrom);
        }

        /// <summary>
        /// Returns the helper's HRESULT; on failure ppValue is null.
        /// </summary>
        protected override HResult GetFieldValueInternal(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue)
        {
            return m_helper.GetFieldValue(pClass, fieldDef, out ppValue);
        }

        public override Slot Slot
        {
            get { return m_helper.Slot; }
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type TypeX
        {
            get
            {
                return m_helper.TypeX;
            }
        }
    }
}
