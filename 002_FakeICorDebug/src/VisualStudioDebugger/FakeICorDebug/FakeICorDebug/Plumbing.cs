using System.Reflection.Adds;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>From metadata to the debuggee app domain and interpreter it belongs to.</summary>
    static class Plumbing
    {
        internal static CachedTypeUniverse GetAssemblyResolver(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            return (CachedTypeUniverse)LmrPlumbing.GetTypeUniverseForType(type);
        }

        internal static CachedTypeUniverse GetAssemblyResolver(ICorValue value)
        {
            return GetAssemblyResolver(value.LmrType);
        }

        internal static ISlotFactory GetSlotFactory(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            return GetAssemblyResolver(type).Host.SlotFactory;
        }

        internal static bool IsMscorlib(this Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            return Utility.IsMscorlib(type);
        }
    }
}
