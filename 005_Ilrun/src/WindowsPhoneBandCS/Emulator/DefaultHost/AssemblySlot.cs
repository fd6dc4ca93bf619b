/*
 * Stands in for an Assembly object inside the interpreter and answers calls made on it from the
 * wrapped metadata assembly. TryExecute switches on the method name, with separate tables for
 * public and non-public methods. A hooked method returns a slot built from the assembly's name,
 * version, flags, public key, attributes or resources. A few names are rejected with an exception.
 * Non-public names not matched fall through to ThrowMethodNotHooked.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    // Wraps an assembly so that the calls made on it can be hooked.
    internal class AssemblySlot : HookedObjectSlot
    {
        private Microsoft.VisualStudio.Debugger.Metadata.Assembly m_assembly;

        internal AssemblySlot(IHost host, Microsoft.VisualStudio.Debugger.Metadata.Assembly assembly, Microsoft.VisualStudio.Debugger.Metadata.Type tAssembly)
            : base(host, tAssembly)
        {
            m_assembly = assembly;
        }

        /// <summary>
        /// Setting useInterpreter true is the only way this method hands a call back to
        /// interpretation, and only InternalGetSatelliteAssembly does so. Public names not matched
        /// return null without reaching ThrowMethodNotHooked.
        /// </summary>
        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments,
            out bool useInterpreter)
        {
            useInterpreter = false;
            if (method.IsPublic)
            {
                switch (method.Name)
                {
                    case "GetHashCode":
                        return Utility.GetSlotForInteger(SlotFactory, GetDefaultHashCode());

                    case "get_CodeBase":
                    case "get_EscapedCodeBase":
                    case "get_Evidence":
                    case "get_ImageRuntimeVersion":
                        // These properties have no value the wrapped metadata assembly can supply
                        // here, so the call fails with an interpreter-specific exception.
                        throw new UnsupportedInterpreterOperationException("Interperter does not support Assembly." + method.Name);

                    case "get_ReflectionOnly":
                        return Utility.GetSlotForBool(SlotFactory, false);

                    case "CreateInstance":
                        return CreateInstanceImpl(virtualMachine, method, callArguments);

                    case "GetCustomAttributes":
                        return Utility.GetCustomAttributesAsArraySlot(virtualMachine, m_assembly, callArguments);
                }
                return null;
            }
            else
            {
                switch (method.Name)
                {
                    // nLoad, and any GetManifestResourceStream overload without exactly four
                    // parameters, break out of the switch to the not-hooked path below.
                    case "nLoad":
                        break;

                    case "nGetSimpleName":
                    case "GetSimpleName":
                        return Utility.GetSlotForString(SlotFactory, m_assembly.GetName().Name);

                    case "InternalGetSatelliteAssembly":
                        useInterpreter = true;
                        return null;
                    case "nGetPublicKey":
                    case "GetPublicKey":
                        return GetPublicKeyImpl();

                    case "nGetFlags":
                    case "GetFlags":
                        return GetFlagsImpl();
                    case "GetCustomAttributes":
                        return Utility.GetCustomAttributesAsArraySlot(virtualMachine, m_assembly, callArguments);
                    case "GetVersion":
                        return GetVersionImpl(virtualMachine);

                    // The slot itself serves as the native handle, so code that passes the handle
                    // back gets this same wrapper.
                    case "GetNativeHandle":
                        return this;
                    case "GetManifestResourceStream":
                        // Only the first two arguments are read: a type used as a namespace scope
                        // and the resource name. A missing resource yields a null slot.
                        if (method.GetParameters().Length == 4)
                        {
                            var parametersSet = callArguments.Args;
                            Type type = SlotDecoder.GetAsType(parametersSet[0]);
                            string name = SlotDecoder.GetAsString(parametersSet[1]);
                            Stream stream = m_assembly.GetManifestResourceStream(type, name);
                            if (stream == null)
                                return Utility.GetSlotForNull(SlotFactory);
                            return Utility.GetSlotForMemoryStream(virtualMachine, (MemoryStream)stream);
                        }
                        break;
                }
            }
            return ThrowMethodNotHooked(method);
        }

        private Slot GetVersionImpl(VirtualMachine vm)
        {
            return Utility.GetSlotForVersion(vm, m_assembly.GetName().Version);
        }

        private Slot GetFlagsImpl()
        {
            var flagsObj = Utility.GetSlotForObject(SlotFactory, m_assembly.GetName().Flags);
            return flagsObj;
        }

        private Slot GetPublicKeyImpl()
        {
            return Utility.GetSlotForObject(SlotFactory, m_assembly.GetName().GetPublicKey());
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Assembly GetAssemblyWorker()
        {
            return m_assembly;
        }


        private Slot CreateInstanceImpl(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments)
        {
            // The name is required. An optional second argument sets case-insensitive lookup, and
            // more than two arguments fail the verify check.
            string name = SlotDecoder.GetAsString(callArguments.Args[0]);
            bool ignoreCase = false;
            if (callArguments.Args.Length >= 2)
                ignoreCase = SlotDecoder.GetAsBoolean(callArguments.Args[1]);

            Assert.Verify(callArguments.Args.Length <= 2, "Unsupported overload");

            // A lookup failure returns null instead of throwing, so a missing type, like a missing
            // parameterless constructor, ends in a null slot rather than an exception.
            Type t = m_assembly.GetType(name, false /* throwOnError */, ignoreCase);
            if (t != null)
            {
                // Only the parameterless constructor ".ctor()" is supported.
                var ctor = t.GetConstructor(Array.Empty<Type>());
                if (ctor != null)
                {
                    return virtualMachine.ExecuteMethod(ctor, new CallArgs());
                }
            }
            return Utility.GetSlotForNull(virtualMachine.SlotFactory);
        }

    }
}
