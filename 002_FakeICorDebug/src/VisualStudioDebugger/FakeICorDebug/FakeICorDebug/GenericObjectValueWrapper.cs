/*
 * Wraps object values as an AbstractGenericObjectValue. CorValueWrapperFactory uses it for object
 * values that do not cast to a heap value, whether or not they cast to a generic value. All
 * members call a FakeValueWrapperImpl: byte copies resolve a fresh virtual address on each call,
 * field reads give an HRESULT with a null value on failure, and Size, Slot and TypeX mirror the
 * underlying ICorValue.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class GenericObjectValueWrapper : AbstractGenericObjectValue
    {
        protected FakeValueWrapperImpl m_helper;

        internal GenericObjectValueWrapper(ICorValue value, FakeProcess process) : base(process, value.Address, value.AppDomain)
        {
            this.m_helper = new FakeValueWrapperImpl(value, process);
        }

        public override int Size
        {
            get
            {
                return m_helper.Size;
            }
        }

        public override void GetValue(IntPtr pTo)
        {
            m_helper.GetValue(pTo);
        }

        public override void SetValue(IntPtr pFrom)
        {
            m_helper.SetValue(pFrom);
        }

        /// <summary>
        /// Field lookup can resolve mscorlib classes from another app domain, as done in the
        /// helper.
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
