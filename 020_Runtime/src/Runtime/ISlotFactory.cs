/*
 * Creates and wraps Slot values: new boxes, heap objects, stack data, arrays, typed references and
 * null references, plus slots for host objects, heap addresses, enums and runtime handles.
 */
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;


namespace Ilrun
{
    internal interface ISlotFactory
    {
        ITypeUniverse TypeUniverse { get; }

        Slot CreateBox(Slot value);
        Slot CreateHeapObject(Type type);
        Slot CreateStackAllocatedData(int sizeInBytes, Type type, IVirtualStackFrame frame);
        Slot CreateTypedReference(Slot reference, Type type);
        Slot CreateArray(Type elementType, int[] dims, int[] lowerBounds);
        Slot CreateNullReference(Type type);
        Slot CreateValueType(Type type);

        Slot GetSlotForHostObject(object value);
        /// <summary>
        /// GetSlotForHeapValue must be told the Type stored at the address, while
        /// GetSlotForHeapObject takes only the address.
        /// </summary>
        Slot GetSlotForHeapValue(IHost host, ulong address, Type type);
        Slot GetSlotForHeapObject(IHost host, ulong address);
        Slot GetSlotForEnum(Type enumType, Slot value);
        Slot GetSlotForRuntimeMethodHandle(MethodBase method);
        Slot GetSlotForRuntimeTypeHandle(Type type, Type handleType);
        Slot GetSlotForRuntimeFieldHandle(FieldInfo field);

        // Converts to a pointer slot (but retains the value)
        Slot CreateReferenceToValueType(Slot value);
        Slot CreateNullReference();
    }
}
