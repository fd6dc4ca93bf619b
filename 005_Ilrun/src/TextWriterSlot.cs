/*
 * Wraps a real TextWriter so interpreted code can write to it. Each public method is run on the
 * real object through ProxyMarshaller, and any non-public method is thrown as not hooked.
 */
using System.IO;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    class TextWriterSlot : RealObjectSlot
    {
        public TextWriterSlot(IHost host, TextWriter writer)
            : base(host, writer, host.TypeUniverse.GetKnownType(KnownType.System_TextWriter))
        {
        }

        internal override Slot TryExecute(
            VirtualMachine virtualMachine,
            MethodBase method,
            CallArgs callArguments,
            out bool useInterpreter)
        {
            // Hooked methods run directly, so the interpreter is never asked to step into
            // TextWriter code.
            useInterpreter = false;

            if (method.IsPublic)
            {
                Slot result = ProxyMarshaller.Execute(virtualMachine, method, callArguments);
                // A null result, e.g. from a void method such as Write, is turned into a null
                // slot, so the caller always gets a slot back.
                if (result == null)
                {
                    return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                }
                return result;
            }

            return ThrowMethodNotHooked(method);
        }
    }
}
