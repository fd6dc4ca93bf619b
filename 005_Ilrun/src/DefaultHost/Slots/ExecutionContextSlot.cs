/*
 * Represents an execution context that the interpreter does not run. The slot is typed as the
 * known ExecutionContext type. Every method call throws MethodNotHookedException, and every field
 * read throws FieldAccessOfHookedObjectSlotException.
 */
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Microsoft.VisualStudio.Debugger.Evaluation;

namespace Ilrun
{
    internal class ExecutionContextSlot : HookedObjectSlot
    {
        public ExecutionContextSlot(IHost host)
            :base(host, host.TypeUniverse.GetKnownType(KnownType.ExecutionContext))
        {

        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
