using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A reference (or pointer): whether it is null, the address it holds, and what it refers to.</summary>
    abstract class AbstractReferenceValue : FakeValueBase, ICorDebugReferenceValue
    {
        protected AbstractReferenceValue(FakeProcess process, ulong address, CorAppDomain appDomain) : base(process, address, appDomain) { }

        public abstract bool IsNull();
        public abstract void GetValue(out ulong pValue);
        public abstract void SetValue(ulong value);
        public abstract HResult HRDereference(out ICorDebugValue ppValue);

        public void IsNull(out int pbNull)
        {
            pbNull = IsNull() ? 1 : 0;
        }

        public int Dereference(out ICorDebugValue ppValue)
        {
            return (int)HRDereference(out ppValue);
        }
    }
}
