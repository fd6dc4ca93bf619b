using System.Collections.Generic;

namespace Ilrun
{
    internal abstract partial class SlotMarshaler<T>
    {
        /// <summary>
        /// Returns a language specific datastructure for an object given the values of its instance fields.
        /// </summary>
        protected abstract T MarshalComplexObjectData(Microsoft.VisualStudio.Debugger.Metadata.Type objectType, IDictionary<Microsoft.VisualStudio.Debugger.Metadata.FieldInfo, T> fieldValues);

        /// <summary>
        /// A managed reference stands for the value it refers to.
        /// </summary>
        protected virtual T MarshalByRefSlot(Slot slot)
        {
            return ConvertSlotToValue(slot.LoadIndirect());
        }

        /// <summary>
        /// A pointer is marshalled as its address, a primitive.
        /// </summary>
        protected virtual T MarshalPointerSlot(Slot slot)
        {
            return MarshalPrimitiveSlot(slot);
        }
    }
}
