/*
 * Adds ICorDebugGenericValue to ArrayValueWrapper for arrays that also cast to a generic value.
 * GetValue and SetValue copy raw bytes through the inherited FakeValueWrapperImpl.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class GenericArrayValueWrapper : ArrayValueWrapper, ICorDebugGenericValue, ICorDebugValue
    {
        internal GenericArrayValueWrapper(ICorValue value, FakeProcess process) : base(value, process) {}

        public void GetValue(IntPtr pTo)
        {
            m_helper.GetValue(pTo);
        }

        public void SetValue(IntPtr pFrom)
        {
            m_helper.SetValue(pFrom);
        }
    }
}
