/*
 * Adds ICorDebugComObjectValue to the two heap-object wrappers so COM objects can report their
 * cached interface types and pointers. Both classes keep their base behavior and forward the two
 * queries to the inherited FakeValueWrapperImpl, which reads them from the underlying
 * CorObjectValue. CorValueWrapperFactory picks these classes when IsComObject is set, and uses the
 * generic variant when the value also casts to a generic value.
 */
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class ComObjectGenericHeapValueWrapper : GenericHeapObjectValueWrapper, ICorDebugComObjectValue
    {
        internal ComObjectGenericHeapValueWrapper(ICorValue value, FakeProcess process) : base(value, process) { }

        public void GetCachedInterfaceTypes(int bIInspectableOnly, out ICorDebugTypeEnum ppInterfacesEnum)
        {
            // Any nonzero bIInspectableOnly is treated as true by the helper.
            m_helper.GetCachedInterfaceTypes(bIInspectableOnly, out ppInterfacesEnum);
        }
        public void GetCachedInterfacePointers(int bIInspectableOnly, int celt, out int pceltFetched, ulong[] ptrs)
        {
            m_helper.GetCachedInterfacePointers(bIInspectableOnly, celt, out pceltFetched, ptrs);
        }
    }

    class ComObjectHeapValueWrapper : ObjectHeapValueWrapper, ICorDebugComObjectValue
    {
        internal ComObjectHeapValueWrapper(ICorValue value, FakeProcess process) : base(value, process) { }

        public void GetCachedInterfaceTypes(int bIInspectableOnly, out ICorDebugTypeEnum ppInterfacesEnum)
        {
            m_helper.GetCachedInterfaceTypes(bIInspectableOnly, out ppInterfacesEnum);
        }
        public void GetCachedInterfacePointers(int bIInspectableOnly, int celt, out int pceltFetched, ulong[] ptrs)
        {
            m_helper.GetCachedInterfacePointers(bIInspectableOnly, celt, out pceltFetched, ptrs);
        }
    }
}
