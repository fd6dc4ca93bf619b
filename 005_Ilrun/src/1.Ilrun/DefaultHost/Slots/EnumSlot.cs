using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using System.Diagnostics;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// This class defines slots of enumeration types.
    /// Enums are set in the beginning based on their containing assembly, and
    /// all that we need to do in the default host is to define a slot
    /// of that exact enum.
    /// 
    /// Note that in the current implementation, it is an assumption that our
    /// enum slot contains another slot as its value.
    /// </summary>
    internal class EnumSlot : DefaultSlot
    {
        Slot m_value;
        Type m_typeEnum;

        /// <summary>
        /// Constructs an enum slot from its value and the type of enum as
        /// it appears in Clr (such as System.UInt32, etc).
        /// </summary>
        /// <param name="value"></param>
        /// <param name="typeEnum"></param>
        internal EnumSlot(Slot value, Type typeEnum)
            : base(value.Host)
        {
            // Make sure that value is primitive, and typeEnum is an enumeration
            SlotDecoder.GetAsPrimitive(value);
            // Throw away result, but still fail for non-enum types and enums that
            // don't derive from System.Enum properly
            Utility.GetUnderlyingEnumType(typeEnum);

            m_value = value;
            m_typeEnum = typeEnum;
        }

        /// <summary>
        /// Reports the enum type, not the primitive type of the wrapped value.
        /// </summary>
        public override Type GetTypeX()
        {
            return m_typeEnum;
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Enum {0}: {1}", m_typeEnum, m_value);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                // The wrapped value is the only child.
                return new Slot[] { m_value };
            }
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            // The bytes come from the wrapped value, since an enum has the layout of its
            // underlying type.
            m_value.GetBytes(buffer, bufferOffset, slotOffset, length);
        }

        public override Slot GetField(FieldInfo field)
        {
            // value__ is the instance field compilers emit for an enum's underlying value. Reading
            // it returns the wrapped slot itself rather than a copy.
            if (field.Name.Equals("value__"))
            {
                return m_value;
            }
            return base.GetField(field);
        }
    }
}
