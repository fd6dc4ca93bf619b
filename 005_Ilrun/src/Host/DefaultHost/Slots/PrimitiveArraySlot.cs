/*
 * Holds a one-dimensional, zero-based array of primitive values for the host, backed by a managed
 * T[] and exposed through the slot interface. Element reads wrap a value in a primitive slot, and
 * writes decode a slot back to T. Byte-level copies go through the non-generic base, so callers
 * can move raw bytes without knowing T. StoreElement, TryBulkCopy and Clear stamp dirtySince with
 * the host's current memory epoch. CloneWorkaround compares that stamp with lastCloned to decide
 * whether an earlier snapshot can be returned instead of copying again.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using System.Reflection.Adds;
namespace Ilrun
{
    /// <summary>
    /// We use this base class to prevent generic explosion in the primitive slots.
    /// </summary>
    internal abstract class PrimitiveArraySlotBase : DefaultSlot
    {
        internal PrimitiveArraySlotBase(DefaultHost h)
            : base(h)
        {
        }

        /// <summary>
        /// Copies length bytes from data, starting at byte offset, into this slot's storage at byte
        /// slotOffset. All offsets and lengths are in bytes, not elements.
        /// </summary>
        internal abstract bool TryBulkCopy(byte[] data, int offset, int slotOffset, int length);
        /// <summary>
        /// Reverse of TryBulkCopy: copies bytes out of this slot's storage into data.
        /// </summary>
        internal abstract bool TryBulkReadBytes(byte[] data, int offset, int slotOffset, int length);
    }

    internal class PrimitiveArraySlot<T> : PrimitiveArraySlotBase, IArraySlot
    {
        private Type m_type;
        private T[] m_data;
        /// <summary>
        /// Kept apart from m_data because the second constructor leaves m_data null, and a clone
        /// may hold fewer elements than this count.
        /// </summary>
        private int m_length;
        /// <summary>
        /// Memory epoch of the latest write. It stays 0 until the first write.
        /// </summary>
        protected int dirtySince = 0;
        /// <summary>
        /// Memory epoch at the last top-level CloneWorkaround. A value of 0 means no snapshot has
        /// been taken.
        /// </summary>
        protected int lastCloned = 0;

        internal PrimitiveArraySlot(DefaultHost host, int length) :
            base(host)
        {
            m_data = new T[length];
            m_length = length;
            m_type = Utility.GetTypeXFromHostType(host.TypeUniverse, typeof(T)).MakeArrayType();
        }

        /// <summary>
        /// Leaves m_data unset so the caller can assign its own array, as CloneWorkaround does.
        /// Clone's two-argument call binds to the constructor above, which allocates.
        /// </summary>
        internal PrimitiveArraySlot(DefaultHost host, int length, bool noArrayInit=false) :
            base(host)
        {
            m_length = length;
            m_type = Utility.GetTypeXFromHostType(host.TypeUniverse, typeof(T)).MakeArrayType();
        }

        public override int CloneWorkAroundDirtySince { get { return dirtySince; } }

        public override Slot CloneWorkaround(CloneWorkaroundContext context)
        {
            // Reuses the earlier snapshot only if one exists and no write happened at or after its
            // epoch. For example, a snapshot at epoch 5 with the last write at epoch 3 returns
            // tracker entry 4. A write at epoch 5 makes dirtySince 5, which is not less than 5, so
            // a new copy is made.
            if (lastCloned != 0 && lastCloned > CloneWorkAroundDirtySince)
            {
                return Host.ExecutionTracker[lastCloned - 1].Value; // nothing changed since previous snapshot, reusing the instance.
            }
            
            // The clone's length is the full source length even when its data is truncated below.
            var clone = new PrimitiveArraySlot<T>(DefaultHost, m_data.Length, false);
            // No point in copying all of the data when we will show just 10,000 items.
            if (m_data.Length > 10000)
            {
                // Keeps 10,001 elements while m_length still reports the full count, so only those
                // first indexes are backed in the clone.
                clone.m_data = m_data.Take(10000 + 1).ToArray();
            }
            else
            {
                clone.m_data = m_data.ToArray();
            }

            // Only the outermost clone records the epoch, so slots cloned as nested children are
            // not reused by the check above.
            if (context.CurrentDepth == 0)
            {
                 lastCloned = Host.CurrentMemoryEpoch;
            }
            return clone;
        }

        public override int GetArrayLength()
        {
            return m_length;
        }

        public override int[] GetDimensions()
        {
            return new int[] { GetArrayLength() };
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return (new Slot[] { }); }
        }

        public override int[] GetLowerBounds()
        {
            int[] bounds = { 0 };
            return bounds;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Array: {{{0}[{1}]}}", typeof(T).FullName, m_length);
        }

        public override Slot GetElement(int index)
        {
            Debug.Assert(m_data != null);
            Debug.Assert(index >= 0 & index < m_length);
            try 
	        {	        
                return Utility.GetSlotForPrimitive(SlotFactory, new PrimitiveValue(m_data[index]));
	        } catch (IndexOutOfRangeException) {
                throw;
	        }         
        }

        public override void StoreElement(int index, Slot value)
        {
            Debug.Assert(m_data != null);
            Debug.Assert(index < m_length);

            PrimitiveValue dataAsPrimitive = SlotDecoder.GetAsPrimitive(value);
            T t;

            try
            {
                // Unboxing needs the exact type. For example, a boxed int stored into a long array
                // throws InvalidCastException, which propagates.
                t = ((T)dataAsPrimitive.BoxedValue);                
            }
            catch (InvalidCastException)
            {
                throw;
            }

            try
            {
                m_data[index] = (T)(t);
                
            }
            catch (IndexOutOfRangeException)
            {
                throw;
            }
            // Marks the array as changed so the next CloneWorkaround makes a new copy.
            dirtySince = Host.CurrentMemoryEpoch;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            // Only these three members are answered here. Any other name returns null with
            // useInterpreter set, handing the call to the interpreter.
            switch (method.Name)
            {
                case "get_Rank":
                    return Utility.GetSlotForInteger(virtualMachine.SlotFactory, 1);

                case "Clone":
                    int len = m_data.Length;
                    // Unlike CloneWorkaround, this makes a full, untruncated copy into a freshly
                    // allocated array.
                    PrimitiveArraySlot<T> result = new PrimitiveArraySlot<T>(DefaultHost, m_data.Length);
                    System.Array.Copy(m_data, result.m_data, len);
                    return result;

                case "GetLowerBound":
                    return Utility.GetSlotForInteger(virtualMachine.SlotFactory, 0);
                default:
                    useInterpreter = true;
                    return null;
            }
        }

        internal override bool TryBulkCopy(byte[] data, int offset, int slotOffset, int length)
        {
            try
            {
                // Buffer.BlockCopy counts in bytes. For an int array, a slotOffset of 8 is element
                // 2. Failures propagate, so true is returned only after a successful copy.
                System.Buffer.BlockCopy(data, offset, m_data, slotOffset, length);
            }
            catch (Exception)
            {
                throw;
            }
            dirtySince = Host.CurrentMemoryEpoch;
            return true;
        }

        internal override bool TryBulkReadBytes(byte[] data, int offset, int slotOffset, int length)
        {
            try
            {
                // Reading does not touch dirtySince, so snapshots stay reusable.
                System.Buffer.BlockCopy(m_data, slotOffset, data, offset, length);
            }
            catch (Exception)
            {
                throw;
            }
            return true;

        }

        public void Clear()
        {
            Array.Clear(m_data, 0, m_data.Length);
            // Zeroing every element counts as a write for snapshot reuse.
            dirtySince = Host.CurrentMemoryEpoch;
        }
    }
}
