/*
 * Gives the signature of a hook that receives a method and its call arguments and returns a Slot.
 */
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal delegate Slot MethodHookDelegate(VirtualMachine vm, MethodBase method, CallArgs args);
}
