/*
 * Wraps a single PrimitiveValue as a slot. Its type is the built-in type for the value's primitive
 * kind, resolved once in the constructor. Byte reads serialize the value and copy out a slice, and
 * field access goes through the CLR-version helper.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Reflection.Adds;
using System.Globalization;
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class PrimitiveSlot : DefaultSlot
    {
        private Type m_type;
        protected PrimitiveValue m_value;

        internal PrimitiveSlot(PrimitiveValue value, IHost host) :
            base(host)
        {
            m_value = value;
            m_type = host.TypeUniverse.GetBuiltInType(m_value.PrimType);
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            byte[] primitiveBytes = PrimitiveImpl.GetBytes(m_value);
            try
            {
                // slotOffset and length index into the serialized bytes of the value. A range past
                // their end makes Array.Copy throw ArgumentException, which propagates.
                Array.Copy(primitiveBytes, slotOffset, buffer, bufferOffset, length);
            }
            catch (ArgumentException)
            {
                throw;
            }
        }

        public override PrimitiveValue GetAsPrimitive()
        {
            return m_value;
        }

        public override string ToString()
        {
            object value = m_value.BoxedValue;
            // Uses the boxed value's runtime type name, so an int 5 prints as "System.Int32: 5".
            return String.Format(CultureInfo.InvariantCulture, "{0}: {1}", value.GetType().ToString(), value.ToString());
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return (new Slot[] { }); }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override Slot GetField(FieldInfo field)
        {
            return ClrVersionUtility.GetClrVersion(Host).GetFieldOfPrimitive(this, field);
        }
    }
}
