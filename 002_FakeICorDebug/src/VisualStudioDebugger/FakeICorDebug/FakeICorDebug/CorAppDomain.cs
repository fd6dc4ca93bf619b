using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>
    /// The debuggee's app domain: its id, the debugger's own interface to it (when the debugger gave one), and the
    /// addresses of the interpreter's objects and locations in it.
    /// </summary>
    class CorAppDomain
    {
        private const ulong FirstAddress = 0x10000;
        private const ulong AddressStep = 0x10;

        private readonly ConditionalWeakTable<Slot, StrongBox<ulong>> m_addresses = new ConditionalWeakTable<Slot, StrongBox<ulong>>();
        private readonly Dictionary<ulong, Slot> m_slots = new Dictionary<ulong, Slot>();
        private ulong m_nextAddress = FirstAddress;

        internal CorAppDomain(int id, ICorDebugAppDomain corDebugAppDomain)
        {
            Id = id;
            ICorDebugAppDomain = corDebugAppDomain;
        }

        public int Id { get; private set; }

        public ICorDebugAppDomain ICorDebugAppDomain { get; private set; }

        /// <summary>The address of an object or location; the same slot keeps its address.</summary>
        internal ulong GetAddress(Slot slot)
        {
            lock (m_slots)
            {
                StrongBox<ulong> address;
                if (!m_addresses.TryGetValue(slot, out address))
                {
                    address = new StrongBox<ulong>(m_nextAddress);
                    m_nextAddress += AddressStep;
                    m_addresses.Add(slot, address);
                    m_slots.Add(address.Value, slot);
                }
                return address.Value;
            }
        }

        /// <summary>The object or location at an address given out by <see cref="GetAddress"/>, or null.</summary>
        internal Slot GetSlotForAddress(ulong address)
        {
            lock (m_slots)
            {
                Slot slot;
                return m_slots.TryGetValue(address, out slot) ? slot : null;
            }
        }
    }
}
