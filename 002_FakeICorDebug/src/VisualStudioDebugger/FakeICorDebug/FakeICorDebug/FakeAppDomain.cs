/*
 * Supplies the app-domain part of the ICorDebug surface, plus a reusable array-backed enumerator.
 * EnumBase walks a fixed array with one cursor that Next, Skip and Reset share. FakeAppDomain
 * keeps the owning FakeProcess and the real CorAppDomain. GetID reads the real domain's Id,
 * GetProcess marshals the FakeProcess out as ICorDebugProcess, and GetArrayOrPointerType derives a
 * metadata type from a FakeType argument and wraps the result in a new FakeType.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>
    /// T is the element type. IT is the enumerator interface that Clone returns, so the runtime
    /// type of a derived instance must implement IT or the cast in Clone throws.
    /// </summary>
    class EnumBase<T, IT>
    {
        T[] m_elements;
        /// <summary>
        /// Cursor holding the index of the next element Next will return.
        /// </summary>
        int m_index;

        public EnumBase(T[] elements)
        {
            m_elements = elements;
            m_index = 0;
        }

        /// <summary>
        /// Shares the source's element array and copies its cursor, so the two instances advance
        /// independently.
        /// </summary>
        EnumBase(EnumBase<T, IT> source)
        {
            m_elements = source.m_elements;
            m_index = source.m_index;
        }

        public void Skip(uint celt)
        {
            m_index += (int)celt;
        }

        public void Reset()
        {
            m_index = 0;
        }

        public void Clone(out IT ppEnum)
        {
            // MemberwiseClone is shallow: the clone shares the element array, starts at the
            // current cursor and moves on its own.
            IT clone = (IT)MemberwiseClone();
            ppEnum = clone;
        }

        public void GetCount(out uint pcelt)
        {
            // Reports the total number of elements, not the number left after the cursor.
            pcelt = (uint)m_elements.Length;
        }

        // It appears that the implementation of the debugger expects these enumeration functions to return S_OK (0) even when the array isn't filled, hence returning 0.
        public int Next(uint celt, T[] values, out uint pceltFetched)
        {
            // The copy is limited by the elements left after the cursor and by values.Length.
            // Example: 5 elements, cursor at 3 and a 4-slot buffer give count 2, and the cursor
            // moves to 5.
            int count = Math.Min(m_elements.Length - m_index, values.Length);

            for (int i = 0; i < count; i++) {
                values[i] = m_elements[m_index + i];
            }

            m_index += count;
            pceltFetched = (uint)count;
            // Returns 0 when at least one element was copied and 1 (S_FALSE) when none were.
            return (count > 0) ? 0 : 1;
        }
    }

    /// <summary>
    /// Maps app-domain requests onto the real CorAppDomain and the owning FakeProcess, which the
    /// derived CLR 4.5 class also uses.
    /// </summary>
    class FakeAppDomain : ICorDebugAppDomain, ICorDebugController, ICorDebugAppDomain2
    {
        protected FakeProcess m_process;
        protected CorAppDomain m_realAppDomain;

        internal FakeAppDomain(FakeProcess process, CorAppDomain realAppDomain)
        {
            this.m_process = process;
            this.m_realAppDomain = realAppDomain;
        }

        public void Stop(uint dwTimeout)
        {
            throw new NotImplementedException();
        }

        public void Continue(int fIsOutOfBand)
        {
            throw new NotImplementedException();
        }

        public void IsRunning(out int pbRunning)
        {
            throw new NotImplementedException();
        }

        public void HasQueuedCallbacks(ICorDebugThread pThread, out int pbQueued)
        {
            throw new NotImplementedException();
        }

        public void EnumerateThreads(out ICorDebugThreadEnum ppThreads)
        {
            throw new NotImplementedException();
        }

        public void SetAllThreadsDebugState(CorDebugThreadState state, ICorDebugThread pExceptThisThread)
        {
            throw new NotImplementedException();
        }

        public void Detach()
        {
            throw new NotImplementedException();
        }

        public void Terminate(uint exitCode)
        {
            throw new NotImplementedException();
        }

        public void CanCommitChanges(uint cSnapshots, ref ICorDebugEditAndContinueSnapshot pSnapshots, out ICorDebugErrorInfoEnum pError)
        {
            throw new NotImplementedException();
        }

        public void CommitChanges(uint cSnapshots, ref ICorDebugEditAndContinueSnapshot pSnapshots, out ICorDebugErrorInfoEnum pError)
        {
            throw new NotImplementedException();
        }

        public int GetProcess(out IntPtr ppProcess)
        {
            // GetComInterfaceForObject returns an interface pointer with a reference already
            // added, which the caller owns.
            ppProcess = Marshal.GetComInterfaceForObject(m_process, typeof(ICorDebugProcess));
            return 0;
        }

        public void EnumerateAssemblies(out ICorDebugAssemblyEnum ppAssemblies)
        {
            throw new NotImplementedException();
        }

        public void GetModuleFromMetaDataInterface(object pIMetaData, out ICorDebugModule ppModule)
        {
            throw new NotImplementedException();
        }

        public void EnumerateBreakpoints(out ICorDebugBreakpointEnum ppBreakpoints)
        {
            throw new NotImplementedException();
        }

        public void EnumerateSteppers(out ICorDebugStepperEnum ppSteppers)
        {
            throw new NotImplementedException();
        }

        public void IsAttached(out int pbAttached)
        {
            throw new NotImplementedException();
        }

        public void GetName(uint cchName, out uint pcchName, StringBuilder szName)
        {
            throw new NotImplementedException();
        }

        public int GetObject(out ICorDebugValue ppObject)
        {
            throw new NotImplementedException();
        }


        public void Attach()
        {
            throw new NotImplementedException();
        }

        public void GetID(out uint pId)
        {
            // Exposes the real domain's Id as an unsigned value.
            pId = (uint)m_realAppDomain.Id;
        }

        public void GetArrayOrPointerType(System.Reflection.Adds.CorElementType elementType, uint nRank, ICorDebugType pTypeArg, out ICorDebugType ppType)
        {
            // pTypeArg must be a FakeType; any other ICorDebugType implementation causes
            // InvalidCastException.
            Microsoft.VisualStudio.Debugger.Metadata.Type typeArg = ((FakeType)pTypeArg).Type;
            Microsoft.VisualStudio.Debugger.Metadata.Type newType;

            // PTR builds a pointer type, SZARRAY a single-dimension vector that ignores nRank, and
            // ARRAY a multi-dimension array of rank nRank. Example: ARRAY with nRank 2 over int
            // gives int[,]. Any other element type throws.
            switch (elementType) {
                case System.Reflection.Adds.CorElementType.ELEMENT_TYPE_PTR:
                    newType = typeArg.MakePointerType();
                    break;

                case System.Reflection.Adds.CorElementType.ELEMENT_TYPE_SZARRAY:
                    newType = typeArg.MakeArrayType();
                    break;

                case System.Reflection.Adds.CorElementType.ELEMENT_TYPE_ARRAY:
                    newType = typeArg.MakeArrayType((int)nRank);
                    break;

                default:
                    throw new NotImplementedException();
            };

            // A new FakeType is built on every call; results are not cached.
            FakeType result = new FakeType(newType, m_process);
            ppType = result;
        }


        public void GetFunctionPointerType(uint nTypeArgs, ICorDebugType[] ppTypeArgs, out ICorDebugType ppType)
        {
            throw new NotImplementedException();
        }

    }
}
