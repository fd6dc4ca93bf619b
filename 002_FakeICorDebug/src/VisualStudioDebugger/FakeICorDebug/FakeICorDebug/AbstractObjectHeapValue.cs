using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>An object on the heap and its fields.</summary>
    abstract class AbstractObjectHeapValue : FakeValueBase, ICorDebugObjectValue
    {
        protected AbstractObjectHeapValue(FakeProcess process, ulong address, CorAppDomain appDomain) : base(process, address, appDomain) { }

        public void GetClass(out ICorDebugClass ppClass)
        {
            ppClass = new FakeClass(TypeX, m_process);
        }

        public int GetFieldValue(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue)
        {
            return (int)GetFieldValueInternal(pClass, fieldDef, out ppValue);
        }

        protected abstract HResult GetFieldValueInternal(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue);
    }
}
