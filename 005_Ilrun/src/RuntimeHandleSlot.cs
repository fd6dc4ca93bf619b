using System;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class RuntimeHandleSlot : HookedObjectSlot
    {
        /// <summary>
        /// The type the handle stands for, which is not the same as the handle's own type passed to
        /// the base.
        /// </summary>
        private readonly Type m_type;

        public RuntimeHandleSlot(IHost host, Type type, Type runtimeHandleType)
            : base(host, runtimeHandleType)
        {
            m_type = type;
        }

        public override Type GetTypeWorker()
        {
            return m_type;
        }

        public override void SetField(Slot value, FieldInfo field)
        {
            // Handle slots are read-only; any field write fails at once.
            throw new InterpreterExecutionException("Illegal SetField() on RuntimeHandleSlot");
        }

        public override string ToString()
        {
            return "RuntimeHandleSlot:" + m_type.ToString();
        }

        public override VirtualAddress GetVirtualAddress()
        {
            // The address is keyed by the Type, so two handles for the same type share a virtual
            // address.
            return new VirtualAddress(m_type);
        }

        public override Slot MakeValueTypeCopy()
        {
            return new RuntimeHandleSlot(Host, m_type, GetTypeX());
        }

        internal override Slot TryExecute(
            VirtualMachine virtualMachine,
            MethodBase method,
            CallArgs callArguments,
            out bool useInterpreter)
        {
            useInterpreter = false;

            // Only methods declared on the handle type itself are hooked, so an inherited or
            // unrelated method falls to the not-hooked throw at the end.
            if (method.DeclaringType.Equals(GetTypeX()))
            {
                switch (method.Name)
                {
                    case "Allocate":
                        // Finds a parameterless instance constructor, public or not, and runs it
                        // in the virtual machine to make a new instance of the handled type.
                        ConstructorInfo ctorInfo = m_type.GetConstructor(
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                            null,
                            new Type[0],
                            null);
                        return virtualMachine.ExecuteMethod(ctorInfo, new CallArgs());

                    case "Instantiate":
                        // The first parameter is an array or by-ref whose element type decides how
                        // the arguments are read: if it is RuntimeTypeHandle, each element is
                        // decoded as a handle, otherwise as a System.Type.
                        bool isLdToken = Utility.IsKnownType(
                            method.GetParameters()[0].ParameterType.GetElementType(),
                            KnownType.System_RuntimeTypeHandle);
                        Slot sTypes = callArguments.Args[0];
                        Type[] types = new Type[sTypes.GetArrayLength()];
                        for (int i = 0; i < types.Length; ++i)
                        {
                            if (isLdToken)
                            {
                                types[i] = SlotDecoder.DecodeRuntimeTypeHandle(sTypes.GetElement(i));
                            }
                            else
                            {
                                types[i] = SlotDecoder.GetAsType(sTypes.GetElement(i));
                            }
                        }
                        // Rebuilds the type from its generic definition with the decoded
                        // arguments, e.g. a handle for List<string> and one argument int give
                        // List<int>. The result takes the same form as the input: a new handle, or
                        // a Type slot.
                        Type newGenericParam = m_type.GetGenericTypeDefinition().MakeGenericType(types);
                        if (isLdToken)
                        {
                            return new RuntimeHandleSlot(Host, newGenericParam, GetTypeX());
                        }
                        else
                        {
                            return Utility.GetSlotForType(SlotFactory, newGenericParam);
                        }

                    case "CreateInstanceForAnotherGenericParameter":
                        return MscorlibHooks.System_RuntimeTypeHandle.CreateInstanceForAnotherGenericParameterHelper(
                            virtualMachine,
                            m_type,
                            callArguments.Args[0]);

                    // IntPtr RuntimeTypeHandle.Value
                    // IntPtr RuntimeTypeHandle.RawValue { [SecurityCritical] get; }
                    case "get_Value":
                    case "get_RawValue":
                        // Both value getters yield a native-int slot that keeps a reference to
                        // this handle, so a later decode of that value still finds m_type.
                        return new RuntimeHandleValueSlot(this, TypeUniverse.GetBuiltInType(CorElementType.I));

                    case "GetRuntimeType":
                        return Utility.GetSlotForType(SlotFactory, m_type);
                }
            }

            return ThrowMethodNotHooked(method);
        }
    }
}
