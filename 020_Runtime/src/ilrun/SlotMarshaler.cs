/*
 * Computes byte sizes of pointer, enum and primitive types, reading enums as their underlying
 * type.
 */
using System;

using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{

    delegate bool CustomSlotMarshaler(Slot slot, out object result);
    static class SlotMarshal
    {
        public static int GetObjectSize(Type type)
        {
            if (type.IsPointer)
                return System.IntPtr.Size;
            if (type.IsEnum)
                type = Utility.GetUnderlyingEnumType(type);
            var pt = PrimitiveImpl.GetPrimitiveTypeFromTypeX(type);
            // A type mapped to PrimitiveType.N has no size here and is rejected.
            if (pt != PrimitiveType.N)
                return PrimitiveImpl.GetSize(pt);
            throw new InterpreterExecutionException("Unable to get size of type");
        }

    }
}
