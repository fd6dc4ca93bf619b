/*
 * Base for slots that hold an address rather than a value. Field reads and writes, field-address
 * requests and method calls are all forwarded to whatever LoadIndirect returns. Subclasses decide
 * where that target lives.
 */
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// Common parent for Address to local, field, element, static field etc.
    /// </summary>
    internal abstract class BaseAddressSlot : DefaultSlot
    {
        public abstract override Slot LoadIndirect();
        public abstract override void StoreIndirect(Slot value);

        protected BaseAddressSlot(IHost host)
            : base(host)
        {
        }

        /// <summary>
        /// The target is loaded again on every call, so a field set through the address changes the
        /// slot currently stored at that location.
        /// </summary>
        public override void SetField(Slot value, Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            this.LoadIndirect().SetField(value, field);
        }

        public override Slot GetField(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            return this.LoadIndirect().GetField(field);
        }

        public override Slot GetFieldAddress(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            return this.LoadIndirect().GetFieldAddress(field);
        }        

        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            return ((DefaultSlot)this.LoadIndirect()).TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
