/*
 * Represents an array stored in a Slot, rather than in an ICorValue, as an AbstractArrayValue.
 * Length, dimensions and lower bounds come from the slot, and rank comes from the array type read
 * once in the constructor. GetElementAtPosition turns a flat position into per-dimension indices
 * and calls GetElement. GetElement either wraps a primitive element's address in the nested
 * FakeDebuggeePrimitiveValue or builds a value for the element slot through the process's
 * FakeValueFactory. The nested class reads and writes element bytes through a virtual address that
 * it fetches again whenever the memory manager's ContinueCount changes.
 */
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class FakeArrayValue : AbstractArrayValue
    {
        private Slot m_slot;
        private Microsoft.VisualStudio.Debugger.Metadata.Type m_type;

        /// <summary>
        /// The app domain is derived from the slot, because there is no ICorValue to supply it.
        /// </summary>
        internal FakeArrayValue(FakeProcess process, Slot slot, ulong addr) : base(process, addr, CorDebugUtility.GetAppDomainForSlot(slot))
        {
            m_slot = slot;
            // The array type is read once and then used for Rank and for the element-type test in
            // GetElement.
            m_type = m_slot.GetTypeX();
        }

        public override Slot Slot
        {
            get { return m_slot; }
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type TypeX
        {
            get { return m_type; }
        }

        public override int Rank
        {
            get { return m_type.GetArrayRank(); }
        }

        public override void GetCount(out uint pnCount)
        {
            pnCount = (uint)m_slot.GetArrayLength();
        }

        public override void GetDimensions(uint cdim, uint[] dims)
        {
            int[] dimensions = m_slot.GetDimensions();
            // Fills one entry per element of dims and ignores cdim, so dims must not be longer
            // than the slot's dimension array.
            for (int i = 0; i < dims.Length; i++)
                dims[i] = (uint)dimensions[i];
        }

        public override void HasBaseIndicies(out int pbHasBaseIndicies)
        {
            // Reports 1 as soon as any lower bound is nonzero. Bounds that are all zero, or an
            // empty bounds array, give 0. Example: bounds {0, 5} give 1.
            foreach (int index in m_slot.GetLowerBounds()) {
                if (index != 0) {
                    pbHasBaseIndicies = 1;
                    return;
                }
            }
            pbHasBaseIndicies = 0;
        }

        public override void GetBaseIndicies(uint cdim, uint[] indicies)
        {
            int[] indexes = m_slot.GetLowerBounds();
            // Writes one entry per lower bound, so indicies must hold at least that many. A
            // negative bound becomes a large uint through the unchecked cast.
            for (int i = 0; i < indexes.Length; i++) {
                indicies[i] = (uint)indexes[i];
            }
        }

        public override void GetElement(uint cdim, int[] indices, out ICorDebugValue ppValue)
        {
            // Only primitive elements of a TargetArraySlot2 take the address path. Every other
            // case, including primitive elements of other slot kinds, goes through the value
            // factory.
            if (m_type.GetElementType().IsPrimitive && m_slot is TargetArraySlot2) {
                // We need special support because we can't store a reference to
                // an arbitrary element in an array.
                var addrSlot = m_slot.GetElementAddress(indices) as TargetAddressSlot;
                // If GetElementAddress returns another slot kind, the as-cast gives null and
                // reading CorValue throws.
                ppValue = new FakeDebuggeePrimitiveValue(addrSlot.CorValue, m_process);
            } else {
                Slot res = m_slot.GetElementAddress(indices);
                ppValue = m_process.FakeValueFactory.CreateFakeValueForSlot(res);
            }            
        }

        public override void GetElementAtPosition(uint nPosition, out ICorDebugValue ppValue)
        {
            int[] indices = CorDebugUtility.GetIndicesFromPosition(m_slot, (int)nPosition);
            // cdim is the number of indices the conversion produced.
            this.GetElement((uint)indices.Length, indices, out ppValue);
        }

        /// <summary>
        /// Gives read and write access to one primitive array element through its address. It
        /// reports no fields.
        /// </summary>
        internal class FakeDebuggeePrimitiveValue : AbstractGenericObjectValue
        {
            private ICorValue m_value;
            private IVirtualAddress m_va;
            /// <summary>
            /// The memory manager's ContinueCount at the time m_va was fetched. A different current
            /// count means the cached address must be fetched again.
            /// </summary>
            private int m_continueCount;

            internal FakeDebuggeePrimitiveValue(ICorValue value, FakeProcess proc) : base(proc, value.Address, value.AppDomain) {
                m_value = value;
                // The count is recorded here but m_va stays null, so the first GetValue or
                // SetValue fetches the address.
                m_continueCount = proc.GlobalContext.MemoryManager.ContinueCount;
            }

            private void RefreshVA()
            {
                m_continueCount = m_process.GlobalContext.MemoryManager.ContinueCount;
                m_va = m_process.GlobalContext.MemoryManager.GetVirtualAddressForCorValue(m_value);
            }

            private void MaybeRefreshVA()
            {
                // Fetches the address again if it was never fetched or if the continue count has
                // moved since.
                if (m_va == null || m_continueCount != m_process.GlobalContext.MemoryManager.ContinueCount)
                {
                    RefreshVA();
                }
            }

            public override void GetValue(IntPtr pTo)
            {
                MaybeRefreshVA();
                var memory = m_va.ReadMemory();
                // Copies the full length of the read buffer, so pTo must have room for that many
                // bytes.
                Marshal.Copy(memory, 0, pTo, memory.Length);
            }

            public override void SetValue(IntPtr pFrom)
            {
                MaybeRefreshVA();
                // Writes exactly Size bytes from the caller's buffer.
                byte[] bytes = new byte[Size];
                Marshal.Copy(pFrom, bytes, 0, bytes.Length);
                m_va.WriteMemory(bytes);
            }

            protected override HResult GetFieldValueInternal(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue)
            {
                ppValue = null;
                // Field lookup on a primitive always fails, returning this fixed HRESULT with a
                // null value.
                return unchecked((HResult)(-2146233597));
            }

            public override Slot Slot
            {
                get { throw new NotImplementedException(); }
            }

            public override Microsoft.VisualStudio.Debugger.Metadata.Type TypeX
            {
                get { return m_value.LmrType; }
            }

            public override void GetType(out System.Reflection.Adds.CorElementType pType)
            {
                pType = m_value.Type;
            }

            public override int Size
            {
                get { return m_value.Size; }
            }
        }
    }
}
