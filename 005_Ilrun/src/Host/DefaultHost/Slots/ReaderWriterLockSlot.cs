/*
 * Represents a System.Threading.ReaderWriterLock in the interpreter. Constructor calls do nothing
 * and return a null slot, and any other method is rejected through ThrowMethodNotHooked.
 */
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;

namespace Ilrun
{
    internal class ReaderWriterLockSlot : HookedObjectSlot
    {
        internal ReaderWriterLockSlot(IHost host) :
            base(host, host.TypeUniverse.GetKnownType(KnownType.System__Threading__ReaderWriterLock))
        {
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;

            if (method.IsConstructor)
            {
                return Utility.GetSlotForNull(SlotFactory);
            }

            return ThrowMethodNotHooked(method);
        }
    }
}
