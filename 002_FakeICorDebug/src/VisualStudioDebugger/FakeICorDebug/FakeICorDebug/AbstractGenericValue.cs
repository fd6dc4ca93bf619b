using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    abstract class AbstractGenericValue : FakeValueBase, ICorDebugGenericValue
    {
        protected AbstractGenericValue(FakeProcess process, ulong address, CorAppDomain appDomain) : base(process, address, appDomain) { }

        public abstract void GetValue(IntPtr pTo);
        public abstract void SetValue(IntPtr pFrom);
    }
}
