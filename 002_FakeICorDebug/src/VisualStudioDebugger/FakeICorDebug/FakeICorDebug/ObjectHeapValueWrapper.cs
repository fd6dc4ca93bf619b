/*
 * Wraps a heap object that does not cast to a generic value, as an AbstractObjectHeapValue. Field
 * reads, Slot, TypeX and Size go through a FakeValueWrapperImpl, and unlike the generic variant it
 * offers no raw byte copy. StringValueWrapper and ComObjectHeapValueWrapper derive from it and
 * reuse the protected helper.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class ObjectHeapValueWrapper : AbstractObjectHeapValue
    {
        protected FakeValueWrapperImpl m_helper;

        internal ObjectHeapValueWrapper(ICorValue value, FakeProcess process) : base(process, value.Address, value.AppDomain)
        {
            this.m_helper = new FakeValueWrapperImpl(value, process);
        }

        protected override HResult GetFieldValueInternal(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue)
        {
            // Returns the helper's HRESULT; failures give a null ppValue instead of an exception.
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

        public override int Size
        {
            get
            {
                return m_helper.Size;
            }
        }
    }
}
