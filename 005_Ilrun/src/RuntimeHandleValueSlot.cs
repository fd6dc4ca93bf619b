using System;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;


namespace Ilrun
{
    /// <summary>
    /// Stands for the IntPtr value taken from a runtime type or method handle. It holds the handle
    /// slot it came from, so asking it for a type or a method decodes that handle again instead of
    /// reading raw memory. Pointer conversions on IntPtr, and reads of the m_value field, give a
    /// new wrapper around the same handle with only the static type changed, so the link to the
    /// handle is kept across casts.
    /// </summary>
    internal class RuntimeHandleValueSlot : HookedObjectSlot
    {
        /// <summary>
        /// The handle slot this value came from; every decode goes back to it.
        /// </summary>
        private Slot m_slot;

        internal RuntimeHandleValueSlot(Slot slot, Type type)
            : base(slot.Host, type)
        {
            m_slot = slot;
        }

        public override Type GetTypeWorker()
        {
            return SlotDecoder.DecodeRuntimeTypeHandle(m_slot);
        }

        public override MethodBase GetMethodWorker()
        {
            return SlotDecoder.DecodeRuntimeMethodHandle(m_slot);
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            // There are no raw bytes behind this value, so a byte-level read fails instead of
            // returning invented data.
            throw new InterpreterExecutionException("GetBytes() not supported for RuntimeHandleValueSlot");
        }

        internal override Slot TryExecute(
            VirtualMachine virtualMachine,
            MethodBase method,
            CallArgs callArguments,
            out bool useInterpreter)
        {
            useInterpreter = false;

            // Only IntPtr methods are hooked; the declaring type is matched by full name.
            if (method.DeclaringType.FullName == "System.IntPtr")
            {
                switch (method.Name)
                {
                    // IntPtr.ToPointer()
                    // IntPtr.op_Explicit(IntPtr)
                    case "ToPointer":
                    case "op_Explicit":
                    {
                        // The method is cast to MethodInfo to get the conversion's target type,
                        // e.g. void* for ToPointer, and the result is re-wrapped under that type
                        // over the same handle slot.
                        Type type = ((MethodInfo)method).ReturnType;
                        return new RuntimeHandleValueSlot(m_slot, type);
                    }
                }
            }

            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }

        public override Slot GetField(FieldInfo field)
        {
            // Reading IntPtr's m_value field yields the same handle typed as void*, not a plain
            // number.
            if (field.Name == "m_value")
            {
                return new RuntimeHandleValueSlot(
                    m_slot,
                    TypeUniverse.GetBuiltInType(CorElementType.Void).MakePointerType());
            }
            return base.GetField(field);
        }
    }
}
