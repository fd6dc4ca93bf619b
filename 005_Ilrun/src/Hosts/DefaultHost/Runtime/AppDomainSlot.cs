/*
 * Stands in for an AppDomain object of the hosted process by answering a fixed set of its method
 * calls directly instead of interpreting them. TryExecute picks the answer by the called method's
 * name: the stored id for the two id queries, false for the unloading check, and a null slot for
 * the rest. Any other name goes to ThrowMethodNotHooked.
 */
namespace Ilrun
{
    using System;
    using System.Reflection.Adds;
    using Infrastructure;
    using MetadataMethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;

    /// <summary>
    /// Represents an AppDomain object in the hosted process. 
    /// </summary>
    internal class AppDomainSlot : HookedObjectSlot
    {
        IHost m_host;
        int m_id;

        internal AppDomainSlot(IHost host, int id) : base(host, host.TypeUniverse.GetKnownType(KnownType.System_AppDomain))
        {
            m_host = host;
            m_id = id;
        }

        internal int Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// useInterpreter is set to false before the switch, so every path, including the fallback,
        /// reports that the interpreter is not used.
        /// </summary>
        internal override Slot TryExecute(VirtualMachine virtualMachine, MetadataMethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            switch (method.Name)
            {
                // Adding or removing an AssemblyResolve handler registers nothing; both names just
                // return a null slot.
                case "add_AssemblyResolve":
                case "remove_AssemblyResolve":
                    return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                case "GetId":
                case "get_Id":
                    return Utility.GetSlotForInteger(virtualMachine.SlotFactory, m_id);
                case "IsUnloadingForcedFinalize":
                    return Utility.GetSlotForBool(virtualMachine.SlotFactory, false);
                case "GetData":
                    return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                case "GetTargetFrameworkName":
                    return Utility.GetSlotForNull(virtualMachine.SlotFactory);
            }
            return ThrowMethodNotHooked(method);
        }
    }
}
