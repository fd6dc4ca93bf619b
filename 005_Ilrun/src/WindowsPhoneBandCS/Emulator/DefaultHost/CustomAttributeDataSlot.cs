/*
 * Wraps a CustomAttributeData for the interpreter. Public methods called on it are run by the
 * reflection subsystem against the wrapped object. Non-public methods go to the base slot's
 * handling.
 */
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal class CustomAttributeDataSlot : HookedObjectSlot
    {
        private CustomAttributeData m_cad;

        internal CustomAttributeDataSlot(IHost host, Microsoft.VisualStudio.Debugger.Metadata.Type tCustomAttributeData, CustomAttributeData cad)
            : base(host, tCustomAttributeData)
        {
            m_cad = cad;
        }


        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments,
            out bool useInterpreter)
        {
            useInterpreter = false;
            if (method.IsPublic)
            {
                return ReflectionSubsystem.InvokeReflection(virtualMachine, m_cad, method, callArguments);
            }
            else
            {
                return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
            }
        }


    }
}
