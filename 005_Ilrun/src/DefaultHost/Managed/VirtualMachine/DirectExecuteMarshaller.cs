using System;
using System.Reflection;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
using System.Reflection.Adds;
using System.Diagnostics;

namespace Ilrun
{
    /// <summary>
    /// Used to do the final translation from a Slot to a previously independent value. If fProxy
    /// is set then we put proxies around things that cannot from the point of the CLR be identically
    /// mapped to a value (strings, classes, etc, since any string you get out is not / cannot be the same object as we
    /// run inside our interpreter. Value types don't pose a problem becase .net value type behavior is exactly like C++
    /// )
    /// </summary>
    class DirectExecuteMarshaller : HostMarshalerBase
    {
        /// <summary>
        /// When true, enums, complex objects and type slots are wrapped in proxies. When false,
        /// enums and types take the base conversion and complex objects throw.
        /// </summary>
        private bool m_fProxy;
        private VirtualMachine m_vm;

        internal DirectExecuteMarshaller(bool fProxy, VirtualMachine vm)
        {
            m_fProxy = fProxy;
            m_vm = vm;
        }

        #region HostMarshallerBase Members
        // Only complex objects (consisting of more than one field by the usual definition of slot 
        // can require a proxy since the way we store basic fields internally corresponds exactly
        // to what the runtime gives us.

        protected override object MarshalEnumSlot(Slot slot)
        {
            if (m_fProxy)
                return MarshalProxiedObject(slot);
            else
                return base.MarshalEnumSlot(slot);
        }

        // figure out if if we need a proxy (ie if its a reference type like a string, object or array and not something with the same memory layout like a value type
        protected override object MarshalComplexObjectSlot(Slot slot)
        {
            RealObjectSlot realSlot = slot as RealObjectSlot;
            ITypeUniverse u = slot.TypeUniverse;
            // A RealObjectSlot already holds a host object, so it is returned unchanged whether or
            // not proxies are enabled.
            if (realSlot != null)
            {
                return realSlot.RealObject;
            }
            else
            {
                // The dummy CultureInfo is always decoded to a real host CultureInfo before the
                // proxy decision, so it is never proxied.
                if (Utility.IsKnownType(slot.GetTypeX(), KnownType.System_Reflection_Adds_LmrCorDummyBinderFactory_DummyCultureInfo))
                    return SlotDecoder.GetAsCultureInfo(slot, m_vm);
                if (m_fProxy)
                    return MarshalProxiedObject(slot);
                else
                    throw new InterpreterExecutionException("Cannot marshal complex object to host");
            }
        }

        private object MarshalProxiedObject(Slot slot)
        {
            ITypeUniverse u = slot.TypeUniverse;
            Microsoft.VisualStudio.Debugger.Metadata.Type tIFmt = u.GetKnownType(KnownType.IFormattable);
            Microsoft.VisualStudio.Debugger.Metadata.Type tIComp = u.GetKnownType(KnownType.IComparable);
            // IFormattable is tested before IComparable. A type implementing both gets a
            // FormattableProxyObject.
            if (Stuff.IsInst(slot, tIFmt, false))
            {
                return new FormattableProxyObject(m_vm, slot);
            }
            else if (Stuff.IsInst(slot, tIComp, false))
            {
                return new ComparableProxyObject(m_vm, slot);
            }
            else
            {
                return new ProxyBase(m_vm, slot);
            }
        }

        protected override object MarshalTypeSlot(Slot typeSlot)
        {
            // Type slots get a plain ProxyBase, never one of the interface-specific proxies.
            if (m_fProxy)
                return new ProxyBase(m_vm, typeSlot);
            else
                return base.MarshalTypeSlot(typeSlot);
        }

        #endregion
    }
}
