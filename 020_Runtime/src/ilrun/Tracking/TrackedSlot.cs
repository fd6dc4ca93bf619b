/*
 * Pairs a Slot with an integer epoch; both are fixed by the constructor, because the setters are
 * private.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ilrun.Tracking
{
   [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This is instantiated through reflection.")]
   internal class TrackedSlot
   {
      public int Epoch { get; private set; }
      public Slot Value { get; private set; }

      public TrackedSlot(int epoch, Slot value)
      {
         this.Epoch = epoch;
         this.Value = value;
      }

      public override string ToString()
      {
         // Epoch 3 gives "Epoch: 3: " followed by the slot's text; a null Value throws here.
         return string.Format("Epoch: {0}: {1}", this.Epoch, this.Value.ToString());
      }
   }
}
