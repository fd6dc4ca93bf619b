/*
 * Keeps an ordered log of tracked slots with at most one entry per run of equal epochs. Add
 * replaces the newest entry when the incoming slot shares its epoch, and appends otherwise.
 * Entries are read by index, count or Last.
 */
namespace Ilrun.Tracking
{
    using System.Collections.Generic;
    using System.Linq;

    class ExecutionTracker
    {
        internal void Clear()
        {
            slots.Clear();
        }

        public TrackedSlot this[int i]
        {
            get { return slots[i]; }
        }

        /// <summary>
        /// Return the most recent slot added to the execution tracker.
        /// </summary>
        public TrackedSlot Last
        {
            // Enumerable.Last throws InvalidOperationException when the tracker is empty.
            get { return slots.Last(); }
        }

        /// <summary>How many slots the tracker holds.</summary>
        public int Count
        {
            get { return slots.Count; }
        }

        List<TrackedSlot> slots = new List<TrackedSlot>(8192);

        /// <summary>
        /// Example: adding slots with epochs 1, 1, 2 leaves two entries, the second epoch-1 slot
        /// and the epoch-2 slot.
        /// </summary>
        public void Add(TrackedSlot trackedSlot)
        {
            var last = slots.LastOrDefault();
            if (last?.Epoch == trackedSlot.Epoch)
            {
                slots[slots.Count - 1] = trackedSlot;
            }
            else
            {
                slots.Add(trackedSlot);
            }
        }
    }
}
