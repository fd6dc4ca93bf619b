/*
 * Wraps a handle value as a ReferenceValueWrapper that also implements ICorDebugHandleValue.
 * HRDereference uses the handle's TryDereference instead of the base class's memory-manager read,
 * and a successful result is wrapped again by CorValueWrapperFactory. The explicit
 * ICorDebugHandleValue.Dereference goes through the ICorDebugReferenceValue implementation, so
 * both interfaces give the same result.
 */
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class HandleValueWrapper : ReferenceValueWrapper, ICorDebugHandleValue
    {
        internal HandleValueWrapper(ICorHandleValue value, FakeProcess process) : base(value, process) {}

        public override int Size
        {
            get { return ((ICorValue)m_value).Size; }
        }

        int ICorDebugHandleValue.Dereference(out ICorDebugValue ppValue)
        {
            return ((ICorDebugReferenceValue)this).Dereference(out ppValue);
        }

        public override HResult HRDereference(out ICorDebugValue ppValue)
        {
            ICorValue iCorValue;
            // Any nonzero HRESULT is returned unchanged with a null value; only a zero result
            // produces a wrapper.
            HResult hResult = ((ICorReferenceValue)((ICorValue)this.m_value).CastToHandleValue()).TryDereference(out iCorValue);

            if (hResult == (HResult)0)
            {
                ppValue = CorValueWrapperFactory.GetFakeValue(iCorValue, Process);
                return hResult;
            }

            ppValue = null;
            return hResult;
        }

        public void GetHandleType(out CorDebugHandleType pType)
        {
            pType = ((ICorValue)m_value).CastToHandleValue().HandleType;
        }

        /// <summary>
        /// Disposes the underlying handle value and always reports 0.
        /// </summary>
        public int Dispose()
        {
            ((IDisposable)((ICorValue)m_value).CastToHandleValue()).Dispose();
            return 0;
        }
    }
}
