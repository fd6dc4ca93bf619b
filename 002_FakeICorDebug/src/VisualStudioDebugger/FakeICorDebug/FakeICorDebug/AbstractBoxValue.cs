using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A boxed value: the value in it, and its bytes.</summary>
    abstract class AbstractBoxValue : FakeValueBase, ICorDebugBoxValue, ICorDebugGenericValue
    {
        protected AbstractBoxValue(FakeProcess process, ulong address, CorAppDomain appDomain) : base(process, address, appDomain) { }

        public abstract void GetObject(out ICorDebugObjectValue ppObject);
        public abstract void GetValue(IntPtr pTo);
        public abstract void SetValue(IntPtr pFrom);
    }
}
