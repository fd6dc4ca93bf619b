using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// This is an converter from a slot into a language specific datastructure.
    /// </summary>
    /// <typeparam name="T">Represents an expression in a language.</typeparam>
    internal abstract partial class SlotMarshaler<T>
    {
        /// <summary>
        /// Creates a language specific datastructure for a slot that represents a Type in the interpreted world.
        /// </summary>
        protected abstract T MarshalTypeSlot(Slot typeSlot);

        /// <summary>
        /// Creates a language specific datastructure for a slot that represents a Assembly in the interpreted world.
        /// </summary>
        protected abstract T MarshalAssemblySlot(Slot assemblySlot);

        /// <summary>
        /// Returns a language specific datastructure for an array of data structures.
        /// </summary>
        protected abstract T MarshalValueArray(T[] elements, Microsoft.VisualStudio.Debugger.Metadata.Type arrayType);

        /// <summary>
        /// Creates a language specific datastructure for a slot capable of storing an interpreted string.
        /// </summary>
        protected abstract T MarshalStringSlot(Slot slot);

        /// <summary>
        /// Returns a language specific datastructure for a primitive value in the interpreter.
        /// </summary>
        protected abstract T MarshalPrimitiveSlot(Slot slot);

        // Given a slot with a null value in it, create a language specific datastructure to keep track of it.
        protected abstract T MarshalNullSlot(Slot slot);

        /// <summary>
        /// Returns a language specific datastructure for an interpreted enum value.
        /// </summary>
        protected abstract T MarshalEnumSlot(Slot slot);

        /// <summary>
        /// Returns a language specific datastructure for an interpreted decimal value.
        /// </summary>
        protected abstract T MarshalDecimalSlot(Slot slot);

        /// <summary>
        /// Creates a memoized version of the serializer.
        /// </summary>
        protected SlotMarshaler()
        {
            // Slots are cached by object identity, so two distinct slots holding equal values get
            // separate entries and each is converted once.
            m_cache = new Dictionary<Slot, T>(new SlotComparer());
        }

        /// <summary>
        /// Compares slots by reference only. RuntimeHelpers.GetHashCode ignores any GetHashCode
        /// override, so the hash always agrees with ReferenceEquals.
        /// </summary>
        private class SlotComparer : IEqualityComparer<Slot>
        {
            public bool Equals(Slot x, Slot y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Slot obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        private Dictionary<Slot, T> m_cache;

        // Make it a little bit easier to call marshal slot.
        public T ConvertSlotToValue(Slot slot)
        {
            // A slot already converted returns the stored result, so the same slot object maps to
            // the same T every time.
            if (m_cache.TryGetValue(slot, out T data))
            {
                return data;
            }

            T result = MarshalSlot(slot);

            // MarshalSlot can call back into ConvertSlotToValue for elements and fields, and a
            // nested call may already have cached this slot. Dictionary.Add would throw on the
            // duplicate key, so the first stored result is kept.
            if (!m_cache.ContainsKey(slot))
            {
                m_cache.Add(slot, result);
            }

            return result;
        }

        // Dispatch the data type of the slot into the correct syntax object for each slot. (bools, ints, arrays, etc.)
        // Will reuse slot definitions for objects that really ought to have unique object slots in the language.
        protected virtual T MarshalSlot(Slot slot)
        {
            // The order of these checks matters. Primitives and enums are dispatched before the
            // null test. A null string, array, pointer or object reaches MarshalNullSlot before
            // any type-specific branch.
            Microsoft.VisualStudio.Debugger.Metadata.Type slotType = slot.GetTypeX();

            if (slotType.IsPrimitive)
            {
                return MarshalPrimitiveSlot(slot);
            }
            else if (slotType.IsEnum)
            {
                return MarshalEnumSlot(slot);
            }
            else if (slot.IsNull())
            {
                return MarshalNullSlot(slot);
            }
            else if (slotType.IsByRef)
            {
                return MarshalByRefSlot(slot);
            }
            else if (slotType.IsPointer)
            {
                return MarshalPointerSlot(slot);
            }
            else if (slotType.IsArray)
            {
                return MarshalArraySlot(slot);
            }

            System.Reflection.Adds.ITypeUniverse universe = slot.TypeUniverse;
            // Strings and Type instances are matched against the universe's built-in types. The
            // Type test is skipped for transparent proxy types.
            if (universe.GetBuiltInType(System.Reflection.Adds.CorElementType.ELEMENT_TYPE_STRING).Equals(slotType))
            {
                return MarshalStringSlot(slot);
            }
            else if (!slot.Host.IsTransparentProxy(slotType) && Stuff.IsInst(slot, universe.GetBuiltInType(System.Reflection.Adds.CorElementType.ELEMENT_TYPE_TYPE), true))
            {
                // Type slots get their own memoized conversion.
                return MarshalTypeSlot(slot);
            }
            else
            {
                // GetKnownTypeNoThrow can return null when the universe does not know decimal. In
                // that case the slot falls through to the assembly test and then to the complex
                // object path.
                Microsoft.VisualStudio.Debugger.Metadata.Type decimalType = universe.GetKnownTypeNoThrow(System.Reflection.Adds.KnownType.System_Decimal);
                if (decimalType != null && decimalType.Equals(slotType))
                {
                    // Performance improvement since decimal definitions are defined in mscorlib and the reflection calls are slow.
                    return MarshalDecimalSlot(slot);
                }
                else
                {
                    // Same null guard as for decimal; without an Assembly type, the slot is
                    // converted as a complex object.
                    Microsoft.VisualStudio.Debugger.Metadata.Type assemblyType = universe.GetKnownTypeNoThrow(System.Reflection.Adds.KnownType.System_Reflection_Assembly);
                    if (assemblyType != null && !slot.Host.IsTransparentProxy(slotType) && Stuff.IsInst(slot, assemblyType, true))
                    {
                        // Assembly slots get their own conversion.
                        return MarshalAssemblySlot(slot);
                    }
                    // Otherwise we have a complex object.
                    return MarshalComplexObjectSlot(slot);
                }
            }
        }

        /// <summary>
        /// Given a slot representing an array of elements, returns language specific data structure for that array.
        /// </summary>
        protected virtual T MarshalArraySlot(Slot slot)
        {
            // A zero-length array yields an empty elements array, which is still passed to
            // MarshalValueArray.
            var elements = new T[slot.GetArrayLength()];

            for (int i = 0; i < elements.Length; i++)
            {
                // Elements go through the cache, so an element slot that appears several times is
                // converted once.
                elements[i] = ConvertSlotToValue(slot.GetElement(i));
            }

            return MarshalValueArray(elements, slot.GetTypeX());
        }

        /// <summary>
        /// Given the object slot of any arbitrary type, provides a data structure in the language that represents the slot.
        /// </summary>
        protected virtual T MarshalComplexObjectSlot(Slot slot)
        {
            // For structs and objects we want to display all their fields and their values.
            Microsoft.VisualStudio.Debugger.Metadata.Type slotType = slot.GetTypeX();

            // Each field slot is converted through the cache. Dictionary.Add throws if the same
            // FieldInfo is listed twice.
            IList<Microsoft.VisualStudio.Debugger.Metadata.FieldInfo> fields = Utility.GetAllInstanceFields(slotType, considerTransparentProxy: true);

            var fieldValues = new Dictionary<Microsoft.VisualStudio.Debugger.Metadata.FieldInfo, T>(fields.Count);
            foreach (Microsoft.VisualStudio.Debugger.Metadata.FieldInfo fieldInfo in fields)
            {
                Slot fieldSlot = slot.GetField(fieldInfo);
                fieldValues.Add(fieldInfo, ConvertSlotToValue(fieldSlot));
            }

            return MarshalComplexObjectData(slotType, fieldValues);
        }
    }

    internal static class SlotUtility
    {
        /// <summary>
        /// The slot must be a DefaultSlot. Any other slot becomes null under the as-cast, and the
        /// call then throws NullReferenceException.
        /// </summary>
        internal static int GetDefaultHashCode(Slot slot)
        {
            DefaultSlot ds = slot as DefaultSlot;
            return ds.GetDefaultHashCode();
        }
    }
}
