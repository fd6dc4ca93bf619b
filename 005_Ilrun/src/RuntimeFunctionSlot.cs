using System;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;


namespace Ilrun
{
    internal class RuntimeFunctionSlot : HookedObjectSlot
    {
        private MethodBase m_method;

        /// <summary>
        /// Looks up the RuntimeMethodHandle type in the type universe that owns the method, so the
        /// handle's type matches the method's universe.
        /// </summary>
        public RuntimeFunctionSlot(IHost host, MethodBase method)
            : this(host, method, LmrPlumbing.GetTypeUniverseForMethod(method).GetKnownType(KnownType.System_RuntimeMethodHandle))
        {
        }

        private RuntimeFunctionSlot(IHost host, MethodBase method, Type typeMethodHandle)
            : base(host, typeMethodHandle)
        {
            m_method = method;
        }

        public override MethodBase GetMethodWorker()
        {
            return m_method;
        }

        internal override Slot TryAutoMarshal(Type expected)
        {
            // A native-int target (CorElementType.I) gets the same method wrapped under the
            // native-int type; every other target falls to the base marshalling.
            if (Utility.GetRawElementType(expected) == CorElementType.I)
            {
                return ConvertToIntPtr();
            }
            return base.TryAutoMarshal(expected);
        }

        public override Slot MakeValueTypeCopy()
        {
            // The copy wraps the same MethodBase under the RuntimeMethodHandle type again, even if
            // this instance was created with the native-int type.
            return new RuntimeFunctionSlot(Host, m_method);
        }

        private RuntimeFunctionSlot ConvertToIntPtr()
        {
            return new RuntimeFunctionSlot(
                Host,
                m_method,
                TypeUniverse.GetBuiltInType(CorElementType.I));
        }

        public override string ToString()
        {
            return "RuntimeFunctionSlot:" + m_method.ToString();
        }

        internal override Slot TryExecute(
            VirtualMachine virtualMachine,
            MethodBase method,
            CallArgs callArguments,
            out bool useInterpreter)
        {
            useInterpreter = false;
            switch (method.Name)
            {
                case "IsNullHandle":
                    // Answered locally: the handle counts as null exactly when no method is
                    // wrapped.
                    return Utility.GetSlotForBool(virtualMachine.SlotFactory, m_method == null);

                case "GetTypicalMethodDefinition":
                    // The wrapped method is returned as it is, with no reduction to a generic
                    // definition.
                    return this;
            }
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
