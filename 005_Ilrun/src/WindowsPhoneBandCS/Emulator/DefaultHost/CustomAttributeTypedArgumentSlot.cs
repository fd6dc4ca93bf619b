/*
 * Wraps a CustomAttributeTypedArgument for the interpreter. Public methods are run by the
 * reflection subsystem against the wrapped argument, and non-public ones go to the base slot's
 * handling.
 */
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    // CustomAttributeTypedArgument is a struct, so a value type copy of this slot
    // is a new slot over the same argument.
    internal class CustomAttributeTypedArgumentSlot : HookedObjectSlot
    {
        private Microsoft.VisualStudio.Debugger.Metadata.CustomAttributeTypedArgument m_cata;

        internal CustomAttributeTypedArgumentSlot(IHost host, Microsoft.VisualStudio.Debugger.Metadata.Type tCustomAttributeTypedArgument, Microsoft.VisualStudio.Debugger.Metadata.CustomAttributeTypedArgument cata)
            : base(host, tCustomAttributeTypedArgument)
        {
            m_cata = cata;
        }

        /// <summary>
        /// Overriding this skips DefaultSlot's field-by-field struct copy, so the copy keeps the
        /// wrapped argument instead of rebuilding fields.
        /// </summary>
        public override Slot MakeValueTypeCopy()
        {
            return new CustomAttributeTypedArgumentSlot(this.Host, this.GetTypeX(), m_cata);
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments,
            out bool useInterpreter)
        {
            useInterpreter = false;
            if (method.IsPublic)
                return ReflectionSubsystem.InvokeReflection(virtualMachine, m_cata, method, callArguments);
            else
                return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }

    }
}
