using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>Fake ICorDebug values for the interpreter's slots, and the slots at addresses the debugger gives back.</summary>
    class FakeValueFactory
    {
        private readonly FakeProcess m_process;

        internal FakeValueFactory(FakeProcess process)
        {
            m_process = process;
        }

        /// <summary>The fake value of a slot: an address slot is seen as the location, an array as a <see cref="FakeArrayValue"/>.</summary>
        internal FakeValueBase CreateFakeValueForSlot(Slot slot)
        {
            var targetAddress = slot as TargetAddressSlot;
            if (targetAddress != null)
                return CorValueWrapperFactory.GetFakeValue(targetAddress.CorValue, m_process);
            if (slot.GetTypeX().IsByRef)
                return CorValueWrapperFactory.GetFakeValue(new CorValue(slot, false), m_process);
            if (slot.GetTypeX().IsArray && !slot.IsNull())
                return new FakeArrayValue(m_process, slot, m_process.GlobalContext.AppDomain.GetAddress(slot));
            return CorValueWrapperFactory.GetFakeValue(CorValue.ForSlot(slot), m_process);
        }

        /// <summary>
        /// The object at an address (or, for a pointer, a pointer of <paramref name="pointerType"/> to the location there);
        /// null when the address holds no such thing.
        /// </summary>
        internal Slot GetSlotForAddr(ulong address, bool isPointer, Microsoft.VisualStudio.Debugger.Metadata.Type pointerType)
        {
            Slot slot = m_process.GlobalContext.AppDomain.GetSlotForAddress(address);
            if (slot == null || slot.GetTypeX().IsByRef != isPointer)
                return null;
            return isPointer ? slot.ConvertToPointer(pointerType) : slot;
        }
    }
}
