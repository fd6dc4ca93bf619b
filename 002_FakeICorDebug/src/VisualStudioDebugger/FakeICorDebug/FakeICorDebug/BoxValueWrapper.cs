/*
 * Wraps an ICorBoxValue as an AbstractBoxValue. Size, Slot, TypeX and raw byte reads go through a
 * FakeValueWrapperImpl over the box. GetObject unwraps the boxed content and wraps it again
 * through CorValueWrapperFactory.
 */
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class BoxValueWrapper : AbstractBoxValue
    {
        private ICorBoxValue m_value;
        private FakeValueWrapperImpl m_helper;

        internal BoxValueWrapper(ICorBoxValue value, FakeProcess process) : base(process, ((ICorValue)value).Address, ((ICorValue)value).AppDomain)
        {
            m_helper = new FakeValueWrapperImpl(value, process);
            m_value = value;
        }

        public override int Size
        {
            get { return m_helper.Size; }
        }

        public override Slot Slot
        {
            get { return m_helper.Slot; }
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type TypeX
        {
            get { return m_helper.TypeX; }
        }

        public override void GetObject(out ICorDebugObjectValue ppObject)
        {
            ICorValue innerValue = m_value.GetObject();
            // The cast assumes the factory's wrapper for the boxed content implements
            // ICorDebugObjectValue; if it does not, InvalidCastException is thrown.
            ppObject = (ICorDebugObjectValue)CorValueWrapperFactory.GetFakeValue(innerValue, m_process);
        }

        public override void GetValue(IntPtr pTo)
        {
            // Copies the box's Size bytes, read through the memory manager, into the caller's
            // buffer.
            m_helper.GetValue(pTo);
        }

        public override void SetValue(IntPtr pFrom)
        {
            throw new NotImplementedException();
        }
    }
}
