/*
 * Represents the address of one element of a multi-dimensional array, given as the array slot plus
 * one index per dimension. Loads and stores pass the whole index tuple to the array's GetElement
 * or StoreElement, so the array itself is read and written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class MDArrayElementAddressSlot : BaseAddressSlot
    {
        private Slot m_array;
        private int[] m_indices;

        public MDArrayElementAddressSlot(Slot array, int[] indices)
            : base(array.Host)
        {
            m_array = array;
            // The indices are copied so that later changes to the caller's array cannot move this
            // address.
            this.m_indices = new int[indices.Length];
            Array.Copy(indices, this.m_indices, indices.Length);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                return new Slot[] { m_array };
            }
        }

        public override Type GetTypeX()
        {
            // The type is a by-ref of the array's element type, so an int[,] gives int&.
            return m_array.GetTypeX().GetElementType().MakeByRefType();
        }

        public override string ToString()
        {
            // Each index is formatted with the invariant culture and joined by commas, so indices
            // {1, 2} print as [1,2].
            string[] b = new string[m_indices.Length];
            for (int i = 0; i < m_indices.Length; i++)
                b[i] = m_indices[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
            string formattedIndexes = string.Join(",", b);
            return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "MDArrayElementAddress of element [{0}] in ({1})", formattedIndexes, m_array);
        }

        public override Slot LoadIndirect()
        {
            return m_array.GetElement(m_indices);
        }

        public override void StoreIndirect(Slot value)
        {
            m_array.StoreElement(m_indices, value);
        }
    }
}
