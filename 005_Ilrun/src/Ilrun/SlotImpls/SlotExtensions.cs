/*
 * Casts a slot to DefaultSlot, throwing MissingTrackedCloneDataException instead when the slot is
 * a MissingTrackedCloneDataSlot; any other non-DefaultSlot fails the cast.
 */
using Ilrun.Tracking;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.CodeAnalysis;

namespace Ilrun.SlotImpls
{
    internal static class SlotExtensions
    {
        public static DefaultSlot AsDefaultSlot(this Slot slot)
        {
            if (slot is MissingTrackedCloneDataSlot)
            {
                throw new MissingTrackedCloneDataException();
            }
            return (DefaultSlot)slot;
        }
    }
}
