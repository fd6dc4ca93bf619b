using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>The interpreter host the fake process runs on, its debuggee app domain and memory.</summary>
    class GlobalContext
    {
        internal GlobalContext(IHost host)
        {
            Host = host;
            var universe = (CachedTypeUniverse)host.TypeUniverse;
            universe.Host = host;
            AppDomain = universe.AppDomain;
            MemoryManager = new MemoryManager(this);
        }

        public IHost Host { get; private set; }

        public CorAppDomain AppDomain { get; private set; }

        public MemoryManager MemoryManager { get; private set; }

        /// <summary>The interpreter's slot for a debuggee value; an array is read through its debuggee value.</summary>
        public Slot GetSlotForCorValue(ICorValue value)
        {
            if (value.CastToArrayValue() != null)
                return new TargetArraySlot2(value, Host);
            return ((CorValue)value).Content;
        }

        /// <summary>The interpreter's address slot for the location of a debuggee value.</summary>
        public Slot GetAddressSlotForCorValue(ICorValue value)
        {
            return ((CorValue)value).Location;
        }
    }
}
