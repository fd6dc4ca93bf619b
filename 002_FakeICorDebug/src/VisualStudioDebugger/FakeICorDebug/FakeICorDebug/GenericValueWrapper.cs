/*
 * Wraps values that cast to a generic value but are neither object nor heap values, as an
 * AbstractGenericValue. GetValue and SetValue copy the value's Size bytes to or from caller memory
 * through FakeValueWrapperImpl, which resolves the virtual address on each call. Slot, TypeX and
 * Size come from the same helper.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class GenericValueWrapper : AbstractGenericValue
    {
        protected FakeValueWrapperImpl m_helper;

        internal GenericValueWrapper(ICorValue value, FakeProcess process) : base(process, value.Address, value.AppDomain)
        {
            this.m_helper = new FakeValueWrapperImpl(value, process);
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
        /// When CorValueWrapperFactory creates this wrapper the value is not a reference, so the
        /// helper takes its value-slot branch.
        /// </summary>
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
