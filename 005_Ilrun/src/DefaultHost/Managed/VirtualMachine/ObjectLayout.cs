using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
using System.Reflection.Adds;
using System.Diagnostics;


namespace Ilrun
{
    /// <summary>
    /// ObjectLayout for a regular type that doesn't have anything magic about it
    /// From the point of the view of the interpreter, this is just the "default"
    /// </summary>
    class DefaultObjectLayout : IObjectLayout
    {
        int m_size;
        int m_alignment = 1;
        bool m_fPrimitiveOrEnum;
        Dictionary<FieldInfo, int> m_offsetDict = new Dictionary<FieldInfo, int>();

        public DefaultObjectLayout(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            // pointers are handled exactly like IntPtr (except they're not boxable)
            if (type.IsPointer)
            {
                // The pointer type is replaced by native int, so it gets the size and alignment of
                // IntPtr.
                type = LmrPlumbing.GetTypeUniverseForType(type).GetBuiltInType(CorElementType.I);
            }

            // If there's a StructLayoutAttribute on the class we want to use it
            StructLayoutAttribute attr = type.StructLayoutAttribute;
            if (null == attr) // every object should have a layout
            {
                // Every type is expected to carry a StructLayoutAttribute. Without one, no size or
                // offsets can be computed.
                throw new AssertedInterpreterExecutionException("Why is there no StructLayoutAttribute for this type?");
            }

            // ok, we have an attribute, let's translate it
            if (attr.Value == LayoutKind.Explicit)
            {
                ITypeUniverse universe = LmrPlumbing.GetTypeUniverseForType(type);
                // for each field check out their fieldoffset
                foreach (FieldInfo field in Utility.GetAllInstanceFields(type, true /*public and private*/))
                {
                    // find out the fieldoffset attribute
                    int fieldOffset = 0;
                    foreach (Microsoft.VisualStudio.Debugger.Metadata.CustomAttributeData cad in field.GetCustomAttributesData())
                    {
                        if (String.Equals(cad.Constructor.DeclaringType.FullName, "System.Runtime.InteropServices.FieldOffsetAttribute"))
                        {
                            foreach (Microsoft.VisualStudio.Debugger.Metadata.CustomAttributeTypedArgument ca in cad.ConstructorArguments)
                            {
                                // return the first reasonable arg
                                if (ReferenceEquals(ca.ArgumentType, universe.GetBuiltInType(CorElementType.I4)))
                                {
                                    // The first Int32 constructor argument of FieldOffsetAttribute
                                    // is taken as the offset. A field without the attribute keeps
                                    // offset 0.
                                    fieldOffset = (int)ca.Value;
                                    break;    // I don't think we'd get duplicate attributes so bye
                                }
                            }

                            // no valid constructor, we're done looking here
                            break;
                        }
                    }

                    // get size of the type of this field
                    int fieldSize;
                    Microsoft.VisualStudio.Debugger.Metadata.Type fieldType = field.FieldType;
                    if (fieldType.IsValueType)
                    {
                        fieldSize = new DefaultObjectLayout(fieldType).m_size;
                    }
                    else
                    {
                        fieldSize = Utility.GetPrimitiveTypeSize(CorElementType.I); // object is reference -> 4/8 bytes in 32/64 bit
                    }

                    // check if this value forces us to increase the object's size

                    // setup the offset we can use in the lookup 
                    m_offsetDict.Add(field, fieldOffset);

                    // The size is the furthest rounded field end. For example, a 2-byte field at
                    // offset 5 ends at 7, which rounds to 8 with alignment 2.
                    int higherBound = fieldOffset + fieldSize;

                    int alignment = GetAlignmentFromFieldSize(fieldSize);
                    higherBound = RoundUpToNearestMultiple(higherBound, alignment);

                    if (higherBound > m_size)
                    {
                        m_size = higherBound;
                    }
                }
                // If the size is explicitly specified just use that
                if (attr.Size != 0)
                {
                    // An explicit Size replaces the computed size entirely, even if it is smaller.
                    // In this branch m_alignment stays 1.
                    m_size = attr.Size;
                }
                return;
            }


            // layoutkind is auto or sequential, same diff

            // enums we dare not call--a list of dare nots:
            if (type.IsEnum)
            {
                // Enums are laid out as their underlying primitive. m_fPrimitiveOrEnum makes every
                // field offset 0.
                type = Utility.GetUnderlyingEnumType(type);
                m_fPrimitiveOrEnum = true; // for us, this is the same thing thing
            }

            // brute force, find out if the thing we're at is a primitive type, this is different
            if (type.IsPrimitive)
            {
                var cet = Utility.GetRawElementType(type);
                m_size = Utility.GetPrimitiveTypeSize(cet);
                m_alignment = m_size;
                m_fPrimitiveOrEnum = true;
                return;
            }

            int currentOffset = 0;
            int maxAlignment = 1;
            foreach (FieldInfo field in Utility.GetAllInstanceFields(type, true /* do public and private  */))
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type fieldType = field.FieldType;

                int fieldSize;
                int fieldAlignment;
                if (fieldType.IsValueType)
                {
                    DefaultObjectLayout fieldLayout = new DefaultObjectLayout(fieldType);
                    fieldSize = fieldLayout.m_size;
                    fieldAlignment = fieldLayout.m_alignment;
                }
                else
                {
                    fieldSize = Utility.GetPrimitiveTypeSize(CorElementType.I); // object is reference -> 4/8 bytes in 32/64 bit
                    fieldAlignment = fieldSize;
                }
                // get the alignment we need
                int alignment = GetAlignmentFromFieldSize(fieldSize);
                // The offset is rounded using the size-derived alignment, but the struct alignment
                // uses the field's own alignment.
                maxAlignment = Math.Max(maxAlignment, fieldAlignment);

                // get the final alignment
                currentOffset = RoundUpToNearestMultiple(currentOffset, alignment);

                // add the current offset
                m_offsetDict.Add(field, currentOffset);

                // increment by size
                currentOffset += fieldSize;
            }
            // use the calculated size if nothing is explicitly specified
            if (attr.Size != 0)
            {
                m_size = attr.Size;
            }
            else
            {
                m_alignment = maxAlignment;
                // For example, fields byte, int, byte get offsets 0, 4 and 8, giving 9 bytes. With
                // max alignment 4 the size is 12. When Size is given, m_alignment stays 1.
                m_size = RoundUpToNearestMultiple(currentOffset, maxAlignment);
            }
        }

        /// <summary>
        /// Odd sizes round up to the next power of two: 3 maps to 4 and 5 to 7 map to 8. Sizes
        /// above 8 and size 0 map to IntPtr.Size, so a 12-byte struct aligns to 8 on 64-bit and 4
        /// on 32-bit.
        /// </summary>
        private static int GetAlignmentFromFieldSize(int sizeOfField)
        {
            switch (sizeOfField)
            {
                case 1: return 1;
                case 2: return 2;
                case 3: case 4: return 4;
                case 5: case 6: case 7: case 8: return 8;
                default: return IntPtr.Size; // greater than eight
            }
        }

        private static int RoundUpToNearestMultiple(int value, int multiple)
        {
            // take the mod of it and add a multile for round up and then subtract the mod for round down
            int higherBound = value + multiple - 1;
            // For example, value 9 and multiple 4 give 12 - 12 % 4 = 12, while value 8 stays 8.
            // The multiple must be positive.
            return higherBound - higherBound % multiple;
        }

        #region ITypeLayout Members
        public int ObjectSize
        {
            get { return m_size; }
        }

        public int GetFieldOffset(FieldInfo field)
        {
            if(m_fPrimitiveOrEnum)
                return 0;

            // A field not recorded for this type throws KeyNotFoundException.
            return m_offsetDict[field];
        }

        #endregion
    }

    /// <summary>
    /// A class that allows magic behavior to have the slots we're given to do the right thing, we forward everything to the slot and that makes it all right
    /// </summary>
    class DelegatedObjectLayout : IObjectLayout
    {
        Slot m_slot;
        internal DelegatedObjectLayout(Slot slot)
        {

            m_slot = slot;
        }
        #region IObjectLayout Members

        public int ObjectSize
        {
            // The slot's layout is fetched on every access and never cached, so it reflects
            // whatever the slot currently reports.
            get { return m_slot.GetObjectLayout().ObjectSize; }
        }

        public int GetFieldOffset(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            return m_slot.GetObjectLayout().GetFieldOffset(field);
        }
        #endregion

    }
}
