/*
 * Presents an ICorArrayValue from the underlying value layer as an AbstractArrayValue. Size, Slot
 * and TypeX come from a FakeValueWrapperImpl built over the same value. Rank, count, dimensions,
 * lower bounds and elements are read from the array view taken once in the constructor. Each
 * element handed out goes back through CorValueWrapperFactory.GetFakeValue, so elements get the
 * same wrapper choice as any other value.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class ArrayValueWrapper : AbstractArrayValue
    {
        private ICorArrayValue m_value;
        /// <summary>
        /// Protected so GenericArrayValueWrapper can reuse the same helper for raw byte copies.
        /// </summary>
        protected FakeValueWrapperImpl m_helper;

        internal ArrayValueWrapper(ICorValue value, FakeProcess process) : base(process, value.Address, value.AppDomain)
        {
            this.m_helper = new FakeValueWrapperImpl(value, process);
            // When CorValueWrapperFactory builds this wrapper, it has already checked that
            // CastToArrayValue returns non-null.
            this.m_value = value.CastToArrayValue();
        }

        public override int Size
        {
            get
            {
                return m_helper.Size;
            }
        }

        public override void GetBaseIndicies(uint cdim, uint[] indicies)
        {
            CorValueUtility.GetBaseIndicies(m_value, cdim, indicies);
        }

        public override void GetCount(out uint pnCount)
        {
            // The int count is converted to the unsigned COM out-parameter.
            pnCount = (uint)m_value.Count;
        }

        public override void GetDimensions(uint cdim, uint[] dims)
        {
            m_value.GetDimensions(cdim, dims);
        }

        public override void GetElement(uint cdim, int[] indices, out ICorDebugValue ppValue)
        {
            ICorValue element = m_value.GetElement(indices);
            ppValue = CorValueWrapperFactory.GetFakeValue(element, m_process);
        }

        public override void GetElementAtPosition(uint nPosition, out ICorDebugValue ppValue)
        {
            // The cast is unchecked by default, so a position above int.MaxValue becomes a
            // negative int.
            ICorValue element = m_value.GetElementAtPosition((int)nPosition);
            ppValue = CorValueWrapperFactory.GetFakeValue(element, m_process);
        }

        public override void HasBaseIndicies(out int pbHasBaseIndicies)
        {
            // Converts the bool into the 1/0 integer form that COM callers expect.
            pbHasBaseIndicies = (m_value.HasBaseIndicies ? 1 : 0);
        }

        public override int Rank
        {
            get { return m_value.Rank; }
        }

        public override Slot Slot
        {
            get { return m_helper.Slot; }
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type TypeX
        {
            get { return m_helper.TypeX; }
        }
    }
}
