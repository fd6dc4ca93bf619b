/*
 * Represents a value-type instance held as an object slot with fields. Its main additions are a
 * cloning shortcut and indirect loads. Loading through it treats its contents as a native integer
 * address and asks the slot factory for the heap value of the expected type found there. Cloning
 * reuses an earlier clone when one is recorded since the last dirty point, and only a top-level
 * clone records the current memory epoch.
 */
using System;
using System.Globalization;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class ValueTypeSlot : ObjectSlot
    {
        public ValueTypeSlot(Type type, IHost host)
            : base(type, host)
        {
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Value Type: {{{0}}}", GetTypeX());
        }

        public override Slot LoadIndirect(Type expectedType)
        {
            // Decodes this value as an IntPtr and widens it to a 64-bit address before asking the
            // factory for a heap value there.
            return Host.SlotFactory.GetSlotForHeapValue(
                Host,
                (ulong)((IntPtr)SlotDecoder.GetAsIntPtr(this)).ToInt64(),
                expectedType);
        }

        public override Slot CloneWorkaround(Slot.CloneWorkaroundContext context)
        {
            // Zero means nothing is recorded; a recorded epoch newer than the last dirty mark lets
            // the tracker entry at lastCloned - 1 be returned instead of copying the fields again.
            if (lastCloned != 0 && lastCloned > CloneWorkAroundDirtySince)
            {
                return Host.ExecutionTracker[lastCloned - 1].Value;
            }

            var clone = new ValueTypeSlot(GetTypeX(), Host);
            CloneFields(clone, context);

            // Only the outermost clone (depth 0) records the epoch, so nested field clones do not
            // update it.
            if (context.CurrentDepth == 0)
            {
                lastCloned = Host.CurrentMemoryEpoch;
            }

            return clone;
        }
    }
}
