/*
 * Converts interpreter Slots into host objects for methods the VM runs directly on the host
 * runtime. BaseMarshaller.GetAsHostObject handles the shared cases and hands the rest to
 * GetAsHostObjectWorker. Each subclass implements that worker with a DirectExecuteMarshaller:
 * DefaultMarshaller turns proxies off, while ProxyMarshaller turns them on where needed. The
 * static Execute helpers pair a new marshaller with a DirectExecuteHook, which uses it to convert
 * 'this' and every argument before invoking the host method.
 */
using System;
using System.Reflection;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
using System.Reflection.Adds;

namespace Ilrun
{
    internal abstract class BaseMarshaller : IObjectMarshaller
    {
        #region IObjectMarshaller Members

        public virtual object GetAsHostObject(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType)
        {
            if (s.IsNull())
                return null;

            // By-ref slots and by-ref expected types are both reduced to their element, so a ref
            // int argument is marshalled as a plain int.
            if (s.GetTypeX().IsByRef)
                s = s.LoadIndirect();

            if (expectedType.IsByRef)
                expectedType = expectedType.GetElementType();

            // Handle marshalling arrays
            if (s.GetTypeX().IsArray)
            {
                // Host element type for the rebuilt array: the expected array's element type, the
                // slot's own element type when System.Array is expected, and otherwise object. For
                // example, an int[] slot passed where object is expected becomes a host object[].
                Microsoft.VisualStudio.Debugger.Metadata.Type valueTypeIfNoArray;
                if (expectedType.IsArray)
                {
                    valueTypeIfNoArray = expectedType.GetElementType();
                }
                else if (expectedType.FullName == "System.Array")
                {
                    valueTypeIfNoArray = s.GetTypeX().GetElementType();
                }
                else
                {
                    valueTypeIfNoArray = LmrPlumbing.GetTypeUniverseForType(expectedType).GetBuiltInType(CorElementType.Object);
                }

                int arrayLength = s.GetArrayLength();
                Array result = Array.CreateInstance(DirectExecuteHook.ConvertToHostType(valueTypeIfNoArray), arrayLength);
                for (int i = 0; i < arrayLength; i++)
                {
                    // Each element recurses through GetAsHostObject, so nested arrays and null
                    // elements go through the same rules.
                    object elementAsHost = GetAsHostObject(s.GetElement(i), valueTypeIfNoArray);
                    try
                    {
                        result.SetValue(elementAsHost, i);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                return result;
            }

            // Handle known types
            if (Utility.IsKnownType(s.GetTypeX(), KnownType.System_Reflection_Adds_LmrCorDummyBinderFactory_DummyNumberFormatInfo))
            {
                // The dummy number-format type is replaced by the host thread's current culture's
                // NumberFormat, not by any value stored in the slot.
                return System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            }

            // handle everything else
            return GetAsHostObjectWorker(s, expectedType);
        }

        internal abstract object GetAsHostObjectWorker(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType);

        #endregion
    }

    /// <summary>
    /// Marshalls everything to its actual type, copying it out if need be but with no such expectations
    /// For example, if you pass a string with this marshaller you'll get an actual string out. Proxies are not
    /// used.
    /// </summary>
    class DefaultMarshaller : BaseMarshaller
    {
        VirtualMachine m_vm;
        internal DefaultMarshaller(VirtualMachine vm)
        {
            m_vm = vm;
        }

        internal override object GetAsHostObjectWorker(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType)
        {
            // Proxies are off, so a complex object that is neither a RealObjectSlot nor the dummy
            // CultureInfo makes DirectExecuteMarshaller throw InterpreterExecutionException.
            return new DirectExecuteMarshaller(false, m_vm).ConvertSlotToValue(s);
        }

        public static Slot Execute(VirtualMachine vm, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs args)
        {
            return new DirectExecuteHook(new DefaultMarshaller(vm)).Execute(vm, method, args);
        }

        public static Slot ExecuteReturnRealObject(VirtualMachine vm, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs args)
        {
            // Passes returnRealObject, so a non-null host result that is not a primitive, a proxy,
            // 'this' or an argument comes back as a RealObjectSlot wrapping the host object.
            return new DirectExecuteHook(new DefaultMarshaller(vm), true).Execute(vm, method, args);
        }
    }

    /// <summary>
    /// Marshalls out simple types in 'raw' form; values passed where an object or IFormattable is expected
    /// are wrapped in a mirror that keeps the actual object inside the VM
    /// </summary>
    class ProxyMarshaller : BaseMarshaller
    {
        VirtualMachine m_vm;
        internal ProxyMarshaller(VirtualMachine vm)
        {
            m_vm = vm;
        }


        internal static Slot Execute(VirtualMachine vm, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs args)
        {
            return new DirectExecuteHook(new ProxyMarshaller(vm)).Execute(vm, method, args);
        }

        #region ObjectMarshaller Members

        internal override object GetAsHostObjectWorker(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType)
        {
            ITypeUniverse u = s.TypeUniverse;
            Microsoft.VisualStudio.Debugger.Metadata.Type tType = s.GetTypeX();
            bool fDirect;
            if (Utility.IsBuiltInType(expectedType, CorElementType.Object) || Utility.IsKnownType(expectedType, KnownType.IFormattable))
            {
                // Proxies apply only when an object or IFormattable parameter receives a
                // non-primitive, non-string VM value. For example, a VM class instance passed as
                // object is wrapped, but a string passed as object arrives as a real string.
                fDirect = PrimitiveImpl.GetPrimitiveTypeFromTypeX(tType) != PrimitiveType.NotPrimitive || tType.Equals(u.GetBuiltInType(CorElementType.String)) || s is RealObjectSlot || s.IsNull();
            }
            else
            {
                fDirect = true; // any other expected type is marshalled directly
            }

            // When fDirect is false, proxying is on and the slot is wrapped in a
            // FormattableProxyObject, ComparableProxyObject or ProxyBase, depending on which
            // interfaces it implements.
            return new DirectExecuteMarshaller(!fDirect, m_vm).ConvertSlotToValue(s);
        }
        #endregion
    }

}
