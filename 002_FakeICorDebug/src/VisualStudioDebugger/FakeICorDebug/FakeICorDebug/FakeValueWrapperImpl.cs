/*
 * Per-value helper that the wrapper classes call for size, type, slot, raw bytes, field reads and
 * COM interface queries on one ICorValue. Raw reads and writes resolve the value's virtual address
 * through the memory manager on every call, with no caching. Field reads map the requested class
 * to a CorClass; when the class belongs to another app domain, they look it up in the system
 * assembly of the value's own domain. Field reads return an HRESULT instead of throwing, and
 * values they produce are wrapped through CorValueWrapperFactory.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class FakeValueWrapperImpl
    {
        private ICorValue m_value;
        private FakeProcess m_process;

        internal FakeValueWrapperImpl(ICorValue value, FakeProcess process)
        {
            m_value = value;
            m_process = process;
        }

        internal void GetValue(IntPtr pTo)
        {
            ICorValue value = m_value;
            // The address is resolved on every call, so reads reflect the current memory-manager
            // state.
            IVirtualAddress address = m_process.GlobalContext.MemoryManager.GetVirtualAddressForCorValue(value);
            byte[] memory = address.ReadMemory();
            // Copies only value.Size bytes, which can be fewer than the buffer returned by
            // ReadMemory.
            Marshal.Copy(memory, 0, pTo, value.Size);
        }

        internal void SetValue(IntPtr pFrom)
        {
            ICorValue value = m_value;
            IVirtualAddress address = m_process.GlobalContext.MemoryManager.GetVirtualAddressForCorValue(value);
            byte[] bytes = new byte[value.Size];
            Marshal.Copy(pFrom, bytes, 0, bytes.Length);
            address.WriteMemory(bytes);
        }

        public HResult GetFieldValue(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue)
        {
            ICorValue value = m_value;
            FakeProcess process = m_process;
            // pClass is passed to ICDSanityChecker2.AssertFakeICD before the cast to FakeClass
            // below.
            ICDSanityChecker2.AssertFakeICD(pClass);
            ICorValue iCorValue;
            try
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type typeX = ((FakeClass)pClass).TypeX;
                CorClass corClass = CorDebugUtility.GetCorClassForTypeX(typeX);
                // Across app domains, only mscorlib types are resolved. Their token is looked up
                // in the system assembly of the value's own domain, and any other type gets a
                // fixed failure HRESULT with a null value.
                if (Plumbing.GetAssemblyResolver(typeX).AppDomain.Id != value.AppDomain.Id)
                {
                    if (!typeX.IsMscorlib())
                    {
                        ppValue = null;
                        return unchecked((HResult)(-2146231256));
                    }
                    corClass = CorDebugUtility.CorModule(((CachedTypeUniverse)Plumbing.GetAssemblyResolver(value)).GetSystemAssembly().ManifestModule).GetClassFromToken(typeX.MetadataToken);
                }
                // fieldDef is cast to int for the lookup.
                iCorValue = CorValueUtility.GetFieldValue(value.CastToObjectValue(), corClass, (int)fieldDef);
            }
            catch (Exception ex)
            {
                ppValue = null;
                // Any exception from the lookup becomes an HRESULT through
                // Marshal.GetHRForException, and ppValue is set to null.
                return (HResult)Marshal.GetHRForException(ex);
            }
            // Wrapping runs outside the try, so exceptions thrown while wrapping reach the caller.
            ppValue = CorValueWrapperFactory.GetFakeValue(iCorValue, process);
            return (HResult)0;
        }

        public int Size
        {
            get { return m_value.Size; }
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type TypeX
        {
            get { return m_value.LmrType; }
        }

        public Slot Slot
        {
            get
            {
                Slot result;
                // Reference values get an address slot; every other value gets a value slot.
                if (m_value.CastToReferenceValue() != null)
                {
                    result = m_process.GlobalContext.GetAddressSlotForCorValue(m_value);
                }
                else
                {
                    result = m_process.GlobalContext.GetSlotForCorValue(m_value);
                }
                return result;
            }
        }

        private CorObjectValue ComObjectValue
        {
            get
            {
                // Null when the object view is not a CorObjectValue. The two interface queries
                // below then throw NullReferenceException.
                CorObjectValue objectValue = m_value.CastToObjectValue() as CorObjectValue;
                if (objectValue != null)
                {
                    return objectValue;
                }
                return null;
            }
        }

        public void GetCachedInterfaceTypes(int bIInspectableOnly, out ICorDebugTypeEnum ppInterfacesEnum)
        {
            // Any nonzero flag is passed on as true.
            CorType[] cachedInterfaceTypes = this.ComObjectValue.GetCachedInterfaceTypes(bIInspectableOnly != 0);
            var types = new ICorDebugType[cachedInterfaceTypes.Length];
            for (int i = 0; i < cachedInterfaceTypes.Length; i++)
            {
                types[i] = new FakeType(cachedInterfaceTypes[i].LmrType, m_process);
            }
            ppInterfacesEnum = new FakeTypeEnum(types);
        }

        public void GetCachedInterfacePointers(int bIInspectableOnly, int celt, out int pceltFetched, ulong[] ptrs)
        {
            // The caller's buffer and count are passed directly to the CorObjectValue.
            ComObjectValue.GetCachedInterfacePointers(bIInspectableOnly != 0, celt, out pceltFetched, ptrs);
        }
    }
}
