using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun.Hooks.DebuggerProbeHooks
{
    /// <summary>
    /// Hooks for SolvaVex.Debugger.Probe.Predict.InstrumentationContainerBuilder, through which instrumented code
    /// reports variable changes, exceptions and void calls, and asks for a snapshot of a value (CloneWorkaround).
    /// </summary>
    internal static class SolvaVex_Debugger_Probe_Predict_InstrumentationContainerBuilder
    {
        internal static Slot LogVariableChange(VirtualMachine vm, MethodBase method, CallArgs args) { return SolvaVex_Debugger_Probe_Predict_Hook.Record(vm, method, args); }
        internal static Slot LogException(VirtualMachine vm, MethodBase method, CallArgs args) { return SolvaVex_Debugger_Probe_Predict_Hook.Record(vm, method, args); }
        internal static Slot LogVoid(VirtualMachine vm, MethodBase method, CallArgs args) { return SolvaVex_Debugger_Probe_Predict_Hook.Record(vm, method, args); }
        internal static Slot ResizeIfNeccessary(VirtualMachine vm, MethodBase method, CallArgs args) { return SolvaVex_Debugger_Probe_Predict_Hook.Record(vm, method, args); }

        /// <summary>Returns a snapshot of the argument, recorded under a new epoch.</summary>
        internal static Slot CloneWorkaround(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return SolvaVex_Debugger_Probe_Predict_Hook.Snapshot(vm.Host, args.Args[0]);
        }
    }
}
