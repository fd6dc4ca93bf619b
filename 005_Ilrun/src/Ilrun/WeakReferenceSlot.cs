using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// Represents a <c>WeakReference</c>, or an object with the same method names.
    /// </summary>
    /// <remarks>
    /// We'll assume that the references never are stale so we don't
    /// need to actually store details about weakness.
    /// </remarks>
    internal class WeakReferenceSlot : HookedObjectSlot
    {
        /// <summary>
        /// The target is held strongly and is never dropped, which is why get_IsAlive always
        /// reports true.
        /// </summary>
        private Slot m_target;

        /// <summary>
        /// Creates a slot for a <c>WeakReference</c> whose target is the given slot.
        /// </summary>
        internal WeakReferenceSlot(Slot target)
            : base(target.Host, GetTypeOfWeakReference(target))
        {
            m_target = target;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                // The target is the only child slot, and a new array is returned on each call.
                return new Slot[]{m_target};
            }
        }

        // Obtains the type of System.WeakReference from the type universe of the given slot.
        private static Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeOfWeakReference(Slot target)
        {
            return target.TypeUniverse.GetKnownType(System.Reflection.Adds.KnownType.System_WeakReference);
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Hook up methods to a default target.
            if (method.IsPublic)
            {
                switch (method.Name)
                {
                    // Hooked accessors answer directly and skip the interpreter; any other public
                    // method falls through to the base class.
                    case "get_Target":
                        useInterpreter = false;
                        return m_target;
                    case "set_Target":
                        useInterpreter = false;
                        // The setter returns a null slot, since it yields no value of its own.
                        m_target = callArguments.Args[0];
                        return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                    case "get_IsAlive":
                        useInterpreter = false;
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, true);
                    case "TryGetTarget":
                        useInterpreter = false;
                        // Args[0] is TryGetTarget's out parameter. The target is written through
                        // it and the method always returns true.
                        callArguments.Args[0].StoreIndirect(m_target);
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, true);
                }
            }

            // Non-public and unhooked methods go to the base class, which also sets
            // useInterpreter.
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
