using System;
using System.Globalization;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;


namespace Ilrun
{
    internal class TypeSlot : HookedObjectSlot
    {
        /// <summary>
        /// The described type; the slot's own type (typeOfType) is System.Type or a subclass, set
        /// in the base class.
        /// </summary>
        private readonly Type m_type;

        public TypeSlot(IHost host, Type type, Type typeOfType)
            : base(host, typeOfType)
        {
            m_type = type;
        }

        internal Type TypeX
        {
            get { return m_type; }
        }

        public override VirtualAddress GetVirtualAddress()
        {
            // Keyed by the described Type, so equal types give the same virtual address.
            return new VirtualAddress(TypeX);
        }

        public string FullName
        {
            get { return m_type.FullName; }
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "System.Type: {{{0}}}", m_type.FullName);
        }

        internal override Slot TryExecute(
            VirtualMachine virtualMachine,
            MethodBase method,
            CallArgs callArguments,
            out bool useInterpreter)
        {
            useInterpreter = false;

            // Read before any name check, so the method must be a MethodInfo.
            Type returnType = ((MethodInfo)method).ReturnType;
            if (method.IsPublic && !method.IsStatic)
            {
                switch (method.Name)
                {
                    // RuntimeTypeHandle TypeHandle { get; }
                    case "get_TypeHandle":
                        // Builds a handle slot for the described type, using the getter's return
                        // type as the handle's type.
                        return virtualMachine.SlotFactory.GetSlotForRuntimeTypeHandle(m_type, returnType);

                    // bool IsDefined(Type, bool);
                    case "IsDefined":
                        bool result = Utility.IsCustomAttributeDefined(
                            m_type,
                            SlotDecoder.GetAsType(callArguments.Args[0]),
                            SlotDecoder.GetAsBoolean(callArguments.Args[1]));
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, result);

                    // RuntimeMethodHandle TypeInitializer { get; }
                    case "get_TypeInitializer":
                        // The type initializer is not provided, so this call throws like any
                        // unhooked method.
                        return ThrowMethodNotHooked(method);

                    // object[] GetCustomAttributes();
                    // object[] GetCustomAttributes(Type, bool);
                    case "GetCustomAttributes":
                        return Utility.GetCustomAttributesAsArraySlot(virtualMachine, m_type, callArguments);

                    // bool IsEquivalentTo(Type)
                    case "IsEquivalentTo":
                        // A null argument gives false without decoding; otherwise the types are
                        // compared with ==.
                        bool isEquivalentTo = callArguments.Args[0].IsNull() == false
                                            && m_type == SlotDecoder.GetAsType(callArguments.Args[0]);
                        return Utility.GetSlotForBool(virtualMachine.SlotFactory, isEquivalentTo);

                    // bool IsInstanceOfType(object)
                    case "IsInstanceOfType":
                        // Uses the interpreter's isinst test of the argument against the described
                        // type.
                        return Utility.GetSlotForBool(
                            virtualMachine.SlotFactory,
                            Stuff.IsInst(callArguments.Args[0], m_type, false));

                    // string GetEnumName(object)
                    // string[] GetEnumNames()
                    case "GetEnumName":
                    case "GetEnumNames":
                        // Null with useInterpreter set tells the caller to interpret these enum
                        // methods' bodies.
                        useInterpreter = true;
                        return null;
                }
            }
            else if (!method.IsPublic && !method.IsStatic)
            {
                switch (method.Name)
                {
                    // Array GetEnumData()
                    case "GetEnumData":
                        useInterpreter = true;
                        return null;

                    // RuntimeTypeHandle GetTypeHandleInternal()
                    case "GetTypeHandleInternal":
                        // Same result as get_TypeHandle, under the internal name.
                        return virtualMachine.SlotFactory.GetSlotForRuntimeTypeHandle(m_type, returnType);

                    // Type IReflectableType.GetTypeInfo()
                    case "System.Reflection.IReflectableType.GetTypeInfo":
                        // Called through an explicit interface name; the slot already plays the
                        // TypeInfo role, so it returns itself.
                        return this;
                }
            }

            return ThrowMethodNotHooked(method);
        }

        public override Type GetTypeWorker()
        {
            return m_type;
        }
    }
}
