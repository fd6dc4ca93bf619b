/*
 * Stands in for a reflected PropertyInfo object, backed by the metadata property it was built
 * from. Public GetValue and SetValue calls run the property's getter or setter, including
 * non-public ones, through Utility.InvokeMethodViaReflection. Other public methods return null
 * with useInterpreter false. Non-public methods fall through to the HookedObjectSlot handling.
 * Which argument holds the index array is chosen from the argument count, matching the GetValue
 * and SetValue overloads.
 */
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class PropertyInfoSlot : HookedObjectSlot
    {
        private PropertyInfo m_property;

        internal PropertyInfoSlot(IHost host, PropertyInfo prop, Type runtimeTypeOfPropertyInfoObject) :
            base(host, runtimeTypeOfPropertyInfoObject)
        {
            m_property = prop;
        }

        public override PropertyInfo GetPropertyWorker()
        {
            return m_property;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            // Non-public members are left to the base class.
            if (method.IsPublic)
            {
                switch (method.Name)
                {
                    case "GetValue":
                        {
                            // Ignoring indexed properties, since our PropertyInfo rarely gives accurate indexer info.
                            MethodBase getHandler = m_property.GetGetMethod(true);
                            if (getHandler == null)
                            {
                                // A property without a getter raises TargetException inside the
                                // interpreted program rather than in the host.
                                throw virtualMachine.GetBuiltInSystemException(KnownType.System__Reflection__TargetException, "Property does not have getter");
                            }

                            // Counts 1, 2 and 5 match GetValue(obj), GetValue(obj, index) and the
                            // five-argument overload whose index array is fourth. Args[0] is the
                            // target object, not the PropertyInfo.
                            int actualArgs = callArguments.Args.Length;
                            Slot argsAsSlot;
                            if (actualArgs == 1)
                            {
                                argsAsSlot = Utility.GetSlotForNull(SlotFactory);
                            }
                            else if (actualArgs == 2)
                            {
                                argsAsSlot = callArguments.Args[1];
                            }
                            else if (actualArgs == 5)
                            {
                                argsAsSlot = callArguments.Args[3];
                            }
                            else
                            {
                                // Any other count returns null with useInterpreter false, so the
                                // call is neither served nor interpreted.
                                return null;
                            }

                            Slot thisAsSlot = callArguments.Args[0];

                            // The index array slot, or a null slot when none was given, is passed
                            // as the getter's arguments.
                            return Utility.InvokeMethodViaReflection(virtualMachine, getHandler, thisAsSlot, argsAsSlot);
                        }

                    case "SetValue":
                        {
                            // Ignoring indexed properties, since our PropertyInfo rarely gives accurate indexer info.
                            MethodBase setHandler = m_property.GetSetMethod(true);
                            if (setHandler == null)
                            {
                                throw virtualMachine.GetBuiltInSystemException(KnownType.System__Reflection__TargetException, "Property does not have setter");
                            }

                            int actualArgs = callArguments.Args.Length;
                            Slot argsAsSlot;
                            // Counts 2, 3 and 6 match SetValue(obj, value), SetValue(obj, value,
                            // index) and the six-argument overload whose index array is fifth.
                            if (actualArgs == 2)
                            {
                                argsAsSlot = Utility.GetSlotForNull(SlotFactory);
                            }
                            else if (actualArgs == 3)
                            {
                                argsAsSlot = callArguments.Args[2];
                            }
                            else if (actualArgs == 6)
                            {
                                argsAsSlot = callArguments.Args[4];
                            }
                            else
                            {
                                return null;
                            }

                            Slot thisAsSlot = callArguments.Args[0];
                            Slot value = callArguments.Args[1];

                            Slot[] args;
                            // The setter takes index parameters first and the value last. For
                            // example, an index array of two elements gives three arguments with
                            // the value at position 2.
                            if (argsAsSlot.IsNull())
                            {
                                args = new Slot[] { value };
                            }
                            else
                            {
                                args = new Slot[argsAsSlot.GetArrayLength() + 1];
                                args[args.Length - 1] = value;
                                for (int i = 0; i < args.Length - 1; i++)
                                {
                                    args[i] = argsAsSlot.GetElement(i);
                                }
                            }

                            Utility.InvokeMethodViaReflection(virtualMachine, setHandler, thisAsSlot, args);

                            // SetValue returns void, so a null slot is returned as the call's
                            // result.
                            return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                        }
                }

                // Public methods other than GetValue and SetValue end here without falling back to
                // the interpreter.
                return null;
            }

            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
