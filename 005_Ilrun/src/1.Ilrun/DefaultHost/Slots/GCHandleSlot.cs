/*
 * Wraps the object that a GCHandle refers to. Construction uses the first constructor argument as
 * the wrapped value and the declaring type as the slot type. The static initializer does nothing.
 * Value-type copies return this same instance, so every copy shares one wrapped value. The only
 * method handled here is AddrOfPinnedObject. Every other call goes to the base hooked slot, which
 * throws MethodNotHookedException.
 */
using System;
using System.Diagnostics;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class GCHandleSlot : HookedObjectSlot
    {
        private Slot m_value;
        public GCHandleSlot(Slot value, IHost host, Type type)
            : base(host, type)
        {
            m_value = value;
        }

        internal static Slot __cctor(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return null; // No special work to initialize
        }

        internal static Slot __ctor(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return new GCHandleSlot(args.Args[0], vm.Host, method.DeclaringType);
        }

        public override Slot MakeValueTypeCopy()
        {
            return this; // Can't make a copy, represents an underlying GC handle.
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = true;

            switch(method.Name)
            {
                case "AddrOfPinnedObject":
                    Type retType = ((MethodInfo)method).ReturnType;
                    // The result is built as a fresh value of the method's return type, with its
                    // m_value field set by hand.
                    ValueTypeSlot vts = new ValueTypeSlot(retType, virtualMachine.Host);
                    FieldInfo retField = retType.GetField("m_value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    // The address of element 0 of the wrapped value is converted to a pointer of
                    // the element type, so a byte[] gives a byte*. This requires the wrapped value
                    // to be an array.
                    Slot fieldValue = m_value.GetElementAddress(0).ConvertToPointer(m_value.GetTypeX().GetElementType().MakePointerType());
                    vts.SetField(fieldValue, retField);
                    useInterpreter = false;
                    return vts;
            }

            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
