/*
 * Host-side proxies for objects that live inside the interpreter's VirtualMachine, each bound to
 * the Slot holding the real object. Host calls on a proxy go through ImplementMethod. It finds the
 * method on the interpreter's copy of the host type, resolves it virtually against the real object
 * and turns the host arguments into slots. It then runs the method in the vm and turns the
 * returned slot back into a host object. Proxies passed as arguments are unwrapped to their slots.
 * If the result is one of those slots, the same proxy is returned.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    class ProxyBase
    {
        protected Slot m_real;
        protected VirtualMachine m_vm;

        public ProxyBase(VirtualMachine vm, Slot s)
        {
            m_vm = vm;
            m_real = s;
        }
        internal Slot Slot
        {
            get { return m_real; }
        }

        private MethodInfo GetMethod(System.Type hostType, string methodName, System.Type[] hostArgTypes)
        {
            // Host types are mapped into the vm's type universe, and a public instance method with
            // exactly these parameter types is looked up.
            Type container = Utility.GetTypeXFromHostType(m_vm.TypeUniverse, hostType);
            var typeXArgs = new Type[hostArgTypes.Length];
            for (int i = 0; i < hostArgTypes.Length; i++)
            {
                typeXArgs[i] = Utility.GetTypeXFromHostType(m_vm.TypeUniverse, hostArgTypes[i]);
            }

            MethodInfo method = container.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, typeXArgs, null);
            return method;
        }
        protected object ImplementMethod(System.Type hostType, string methodName, System.Type[] hostArgTypes, object[] hostArgs)
        {
            MethodInfo baseMethod = this.GetMethod(hostType, methodName, hostArgTypes);
            // Virtual resolution selects the override on the real object's runtime type, so
            // ToString runs the object's own override.
            MethodInfo methodToCall = m_vm.ResolveVirtual(m_real, baseMethod);

            Slot[] slotArgs = new Slot[hostArgs.Length];
            for (int i = 0; i < hostArgs.Length; i++)
            {
                slotArgs[i] = this.GetSlotForObject(hostArgs[i]);
            }

            Slot retSlot = m_vm.ExecuteMethod(methodToCall, new CallArgs(m_real, slotArgs));
            // If the call returns the very slot of a proxy argument, that proxy is returned so the
            // host keeps reference identity.
            for (int i = 0; i < hostArgs.Length; i++)
            {
                if (hostArgs[i] is ProxyBase proxyArg && (object)retSlot == (object)proxyArg.m_real)
                {
                    return proxyArg;
                }
            }
            // Array results are not marshalled back to the host; such calls throw.
            if (retSlot.GetTypeX().IsArray)
            {
                throw new AssertedInterpreterExecutionException("Direct execute marshalling a method returning an array is not supported");
            }

            return SlotDecoder.GetAsHostObject(retSlot);
        }

        private Slot GetSlotForObject(object hostArg)
        {
            // A proxy passes its own slot; any other host object is turned into a new slot by the
            // vm's SlotFactory.
            ProxyBase proxyArg = hostArg as ProxyBase;
            if (proxyArg != null)
            {
                return proxyArg.m_real;
            }

            Slot slot = Utility.GetSlotForObject(m_vm.SlotFactory, hostArg);
            return slot;
        }

        public override bool Equals(object obj)
        {
            // The result is unboxed directly, so the interpreted method must return the expected
            // primitive.
            return (bool)ImplementMethod(typeof(object), "Equals", new System.Type[] { typeof(object) }, new object[] { obj });
        }

        public override int GetHashCode()
        {
            return (int)ImplementMethod(typeof(object), "GetHashCode", new System.Type[] { }, new object[] { });
        }

        public override string ToString()
        {
            return (string)ImplementMethod(typeof(object), "ToString", new System.Type[] { }, new object[] { });
        }
    }

    class FormattableProxyObject : ProxyBase, IFormattable
    {
        public FormattableProxyObject(VirtualMachine vm, Slot s) : base(vm, s) { }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return (string)ImplementMethod(typeof(IFormattable), "ToString", new System.Type[] { typeof(string), typeof(IFormatProvider) }, new object[] { format, formatProvider });
        }
    }

    class ComparableProxyObject : ProxyBase, IComparable
    {
        public ComparableProxyObject(VirtualMachine vm, Slot s) : base(vm, s) { }
        public int CompareTo(object obj)
        {
            // Checks in the vm that the real object implements IComparable before dispatch, so a
            // missing implementation raises an interpreter exception rather than a failed lookup.
            if (Stuff.IsInst(m_real, Utility.GetTypeXFromHostType(m_vm.TypeUniverse, typeof(IComparable)), false) == false)
            {
                throw new InterpreterExecutionException("Slot must implement IComparable");
            }

            return (int)ImplementMethod(typeof(IComparable), "CompareTo", new System.Type[] { typeof(object) }, new object[] { obj });
        }
    }
}
