using System.Linq;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>The fields of a debuggee object or struct.</summary>
    class CorObjectValue : ICorObjectValue
    {
        private readonly CorValue m_value;

        internal CorObjectValue(CorValue value)
        {
            m_value = value;
        }

        public ICorValue GetFieldValue(CorClass corClass, int fieldToken)
        {
            FieldInfo field = corClass.LmrType
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(f => f.MetadataToken == fieldToken);
            if (field == null)
                throw new CorDebugFailureException(HResult.E_INVALIDARG);
            return new CorValue(m_value.Content.GetFieldAddress(field), false);
        }

        /// <summary>Whether the object wraps a COM object (a runtime callable wrapper).</summary>
        public bool IsComObject
        {
            get { return m_value.Content.IsComObject; }
        }

        /// <summary>
        /// The interface types cached for a COM object. The interpreter creates no COM objects, so it caches none.
        /// </summary>
        public CorType[] GetCachedInterfaceTypes(bool bIInspectableOnly)
        {
            return new CorType[0];
        }

        /// <summary>The interface pointers cached for a COM object (none, as above).</summary>
        public void GetCachedInterfacePointers(bool bIInspectableOnly, int celt, out int pceltFetched, ulong[] ptrs)
        {
            pceltFetched = 0;
        }
    }
}
