using Ilrun.Tracking;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun.Hooks.DebuggerProbeHooks
{
    /// <summary>
    /// Hooks for SolvaVex.Debugger.Probe.Predict.Hook, the calls the probe's instrumentation makes to report what the
    /// predicted code does. Each call is a step of the prediction: it opens a new memory epoch and records a snapshot
    /// of the values it reports in the host's <see cref="ExecutionTracker"/>.
    /// </summary>
    internal static class SolvaVex_Debugger_Probe_Predict_Hook
    {
        internal static Slot StartNewSubmission(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            vm.Host.ExecutionTracker.Clear();
            return Record(vm, method, args);
        }

        internal static Slot BeginLoop(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot BeginInsideLoop(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot EndInsideLoop(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot EndInsideDoWhileLoop(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot EndLoop(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogEnterMethod(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogExitMethod(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogEnterBranch(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogExitBranch(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogJump(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogObject(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot AddException(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogLoopValue(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogPostfix(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot LogPrefix(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }
        internal static Slot GetValuesForIndexesOuterStorage(VirtualMachine vm, MethodBase method, CallArgs args) { return Record(vm, method, args); }

        /// <summary>
        /// Records a snapshot of each argument in a new epoch, and returns what the instrumented call returns: nothing
        /// for a void method, else the reported value passed through (the first argument).
        /// </summary>
        internal static Slot Record(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Slot first = null;
            bool haveFirst = false;
            foreach (Slot arg in args.Args)
            {
                if (!haveFirst)
                {
                    first = arg;
                    haveFirst = true;
                }
                Snapshot(vm.Host, arg);
            }

            var info = method as MethodInfo;
            if (info == null || info.ReturnType.FullName == "System.Void")
            {
                return null;
            }
            return first != null && Stuff.IsInst(first, info.ReturnType, true) ? first : VirtualMachine.GetDefaultValueForType(info.ReturnType, vm.SlotFactory);
        }

        /// <summary>A copy of <paramref name="value"/> as it is now, kept under a new memory epoch.</summary>
        internal static Slot Snapshot(IHost host, Slot value)
        {
            host.AdvanceMemoryEpoch();
            Slot clone = value == null ? null : value.CloneWorkaround(new Slot.CloneWorkaroundContext());
            host.ExecutionTracker.Add(new TrackedSlot(host.CurrentMemoryEpoch, clone));
            return clone;
        }
    }
}
