/*
 * Represents an interpreted array of any rank as one flat Slot array plus per-dimension lengths
 * and lower bounds. Each element is created with its type's default the first time GetElement
 * reads it. GetIndex turns an index tuple into a flat position for both GetElement and
 * StoreElement. Writes and Clear stamp dirtySince with the host's memory epoch, and
 * CloneWorkaround compares that stamp with lastCloned to reuse an earlier snapshot instead of
 * copying again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    [DebuggerDisplay("{DebuggerDisplay()}")]
    internal class ArraySlot : DefaultSlot, IArraySlot
    {
        #region CloneWorkAround


        public override int CloneWorkAroundDirtySince
        {
            get
            {
                // Latest change epoch of the array or of any element it holds, so a change inside
                // an element also counts as a change to the array. Including dirtySince keeps the
                // sequence non-empty, so Max still has a value when every element is null.
                return m_data.Where(x => x != null).Select(x => x.CloneWorkAroundDirtySince).Union(new[] { dirtySince }).Max();
            }
        }


        public override Slot CloneWorkaround(CloneWorkaroundContext context)
        {
            // A zero lastCloned means no snapshot has been recorded. Otherwise, if the last
            // top-level snapshot is newer than every change, the clone stored in the execution
            // tracker is returned instead of a new copy.
            if (lastCloned != 0 && lastCloned > CloneWorkAroundDirtySince)
                return this.Host.ExecutionTracker[lastCloned - 1].Value;
            // This constructor skips allocating storage because m_data is assigned from the copied
            // elements below. The clone shares the dims and lower-bound arrays with the source.
            var resultSlot = new ArraySlot(this.Host, this.ElementType, m_dims, m_lowerBounds, true);

            // Null entries are elements that were never touched, and they stay null in the clone.
            // A 1D array of 25000 elements clones to the first 10000 copies plus one message slot,
            // giving a length of 10001.
            if (m_dims.Length > 1)
            {
                // Multi dimensional array - shouldn't be too big to copy, don't bother with the limit.
                resultSlot.m_data = m_data.Select(x => x != null ? context.GetSlotForSource(x) : null).ToArray();
            }
            else if (m_dims[0] > 10000)
            {
                // Large 1D arrays, should show only part of the array
                resultSlot.m_data = m_data.Take(10000).Select(x => x != null ? context.GetSlotForSource(x) : null).Concat(new Slot[] { new StringSlot("Can't show more than " + 10000 + " values.", this.Host) }).ToArray();
            }
            else
            {
                resultSlot.m_data = m_data.Select(x => x != null ? context.GetSlotForSource(x) : null).ToArray();
            }

            // Only the outermost clone records the epoch, so nested clones made while copying a
            // larger graph leave lastCloned unchanged.
            if (context.CurrentDepth == 0)
                lastCloned = Host.CurrentMemoryEpoch;
            return resultSlot;
        }

        private string DebuggerDisplay()
        {
            return string.Format(CultureInfo.CurrentCulture, "Array:{0}, len={1}", m_elementType.ToString(), m_data.Length);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Array: {{{0}[{1}]}}", m_elementType, m_data.Length);
        }


        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                return m_data;
            }
        }

        #endregion

        public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeX()
        {
            // A one-dimensional, zero-based array becomes a vector type (T[]). Any other shape,
            // including a single dimension with a non-zero lower bound, becomes a multidimensional
            // array type of that rank.
            if (m_lowerBounds.Length == 1 && m_lowerBounds[0] == 0)
                return m_elementType.MakeArrayType();
            else
                return m_elementType.MakeArrayType(Rank);
        }

        /// <summary>
        /// The elements are kept in one flat array whose entries are created when first accessed.
        /// This maps the indices of all dimensions to the position in that array.
        /// </summary>       
        /// <param name="indices"></param>
        /// <returns></returns>
        private int GetIndex(int[] indices)
        {
            // The first index varies fastest, and the stride of dimension i is the product of the
            // earlier lengths. Example: dims {2,3}, lower bounds {0,0}, indices {1,2} give 1*1 +
            // 2*2 = 5 of 6 slots.
            int index = 0;
            int offset = 1;
            for (int i = 0; i < indices.Length; i++)
            {
                int rank = indices[i] - m_lowerBounds[i]; // this makes sure we're starting from offset 0.
                index += offset * rank;
                offset *= m_dims[i];
            }

            return index;
        }


        private int Rank { get { return m_dims.Length; } }

        public override bool IsNull()
        {
            return false;
        }
        
        public Microsoft.VisualStudio.Debugger.Metadata.Type ElementType { get { return m_elementType; } }

        public override void StoreElement(int index, Slot value)
        {
            StoreElement(new[] { index }, value);
        }

        public override void StoreElement(int[] indices, Slot value)
        {
            int index = GetIndex(indices);
            m_data[index] = value;
            // Makes CloneWorkAroundDirtySince newer than lastCloned, so the next CloneWorkaround
            // builds a fresh copy.
            dirtySince = Host.CurrentMemoryEpoch;
        }


        public override int[] GetDimensions()
        {
            var result = new int[m_dims.Length];
            Array.Copy(m_dims, result, result.Length);
            return result;
        }

        public override int[] GetLowerBounds()
        {
            var result = new int[m_lowerBounds.Length];
            Array.Copy(m_lowerBounds, result, result.Length);
            return result;
        }

        public override int[] GetUpperBounds()
        {
            var result = new int[m_lowerBounds.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = m_lowerBounds[i] + m_dims[i] - 1;
            return result;
        }

        public override Slot GetElement(int index)
        {
            return GetElement(new[] { index });
        }

        public override Slot GetElement(int[] indices)
        {
            int index = GetIndex(indices);
            Slot result = m_data[index];
            // The default slot is cached, so later reads and writes see the same object. Reading
            // does not change dirtySince.
            if (result == null)
            {
                result = GetUninitializedElement();
                m_data[index] = result;
            }
            return m_data[index];
        }

        /// <summary>
        /// This is used by GetElement to get the "default" element when first retrieving an element.
        /// </summary>
        /// <returns></returns>
        private Slot GetUninitializedElement()
        {
            return VirtualMachine.GetDefaultValueForType(m_elementType, SlotFactory);
        }

        public override int GetArrayLength()
        {
            return m_data.Length;
        }

        public override void BulkCopyArrayElementsTo(DefaultSlot targetArray)
        {
            var result = targetArray as ArraySlot;
            if (result != null)
            {
                int length = m_data.Length;
                // Copies Slot references, not values, so both arrays share element objects, and
                // untouched source entries copy as null. Any other kind of target falls back to
                // DefaultSlot's element-by-element walk.
                Array.Copy(m_data, result.m_data, length);
            }
            else
            {
                base.BulkCopyArrayElementsTo(targetArray);
            }
        }

        public void Clear()
        {
            // Fills every element with a fresh default slot instead of null, so after clearing no
            // element is left to be created on first read.
            var IsValueType = m_elementType.IsValueType;
            if (IsValueType)
            {
                for (var i = 0; i < m_data.Length; i++)
                {
                    m_data[i] = DefaultHost.SlotFactory.CreateValueType(m_elementType);
                }
            }
            else
            {
                for (var i = 0; i < m_data.Length; i++)
                {
                    m_data[i] = DefaultHost.SlotFactory.CreateNullReference();
                }
            }
            dirtySince = Host.CurrentMemoryEpoch;
        }

        internal ArraySlot(IHost host, Microsoft.VisualStudio.Debugger.Metadata.Type elementType, int[] dims,
            int[] lowerBounds)
            : base(host)
        {
            // The length is the product of all dimensions: dims {2,3} gives 6, and any zero
            // dimension gives 0. The dims and lower-bound arrays are kept as passed, not copied.
            int length = 1;
            for (int i = 0; i < dims.Length; i++)
            {
                length *= dims[i];
            }
            m_data = new Slot[length];
            m_elementType = elementType;
            m_dims = dims;
            m_lowerBounds = lowerBounds;
        }

        private Microsoft.VisualStudio.Debugger.Metadata.Type m_elementType;
        private Slot[] m_data;
        private int[] m_dims;
        private int[] m_lowerBounds;

        // When did we last modify the values of the elements in this array.
        protected int dirtySince;

        /// <summary>
        /// Memory epoch recorded by the last top-level CloneWorkaround. It is zero until the first
        /// one.
        /// </summary>
        protected int lastCloned;

        /// <summary>
        /// Creates the array without allocating the element storage.
        /// </summary>
        private ArraySlot(IHost host, Microsoft.VisualStudio.Debugger.Metadata.Type elementType, int[] dims, int[] lowerBounds, bool noArrayInit = true)
            : base(host)
        {
            // m_data stays null here, so the caller must assign it before any element access.
            m_elementType = elementType;
            m_dims = dims;
            m_lowerBounds = lowerBounds;
        }

    }
}
