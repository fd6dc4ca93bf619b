/*
 * Represents a managed string held as a plain .NET string value. Field reads are answered from
 * that value where possible: the length field, under either runtime's name, gives the string's
 * length, and the object's type-pointer field gives an EETypeSlot for System.String. Any other
 * field goes through the host's string field-address helper and an indirect load. Field writes are
 * refused because strings are immutable.
 */
using System;
using System.Globalization;
using System.Reflection.Adds;

using Microsoft.VisualStudio.Debugger.Metadata;

using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;


namespace Ilrun
{
    internal class StringSlot : DefaultSlot
    {
        private Type m_type;
        private readonly string m_val;

        private const string StringLengthFieldName = "m_stringLength";
        /// <summary>
        /// Length field name used by .NET Core, checked next to the .NET Framework name above.
        /// </summary>
        private const string StringLengthFieldNameNetCore = "_stringLength";
        /// <summary>
        /// Name of the type-pointer field declared on System.Object.
        /// </summary>
        private const string EETypeFieldName = "m_pEEType";

        public StringSlot(string value, IHost host)
            : base(host)
        {
            m_val = value;
            m_type = host.TypeUniverse.GetBuiltInType(CorElementType.String);
        }

        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "String: \"{0}\"", m_val);
        }

        protected internal override string GetStringWorker()
        {
            return m_val;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override Slot GetField(FieldInfo field)
        {
            // As written, && binds tighter than ||, so a field named _stringLength matches
            // whatever its declaring type.
            if (Utility.IsBuiltInType(field.DeclaringType, CorElementType.String)
                    && field.Name.Equals(StringLengthFieldName) || field.Name.Equals(StringLengthFieldNameNetCore))
            {
                // The length comes from the held string, e.g. "hello" gives 5.
                return Utility.GetSlotForInteger(SlotFactory, m_val.Length);
            }

            if (Utility.IsBuiltInType(field.DeclaringType, CorElementType.Object)
                    && field.Name.Equals(EETypeFieldName))
            {
                // The type-pointer field yields a slot that describes System.String, the type of
                // this slot.
                return new EETypeSlot(
                    field.FieldType,
                    GetTypeX(),
                    Host);
            }

            // All other fields are resolved to an address first and then loaded through it.
            return GetFieldAddress(field).LoadIndirect();
        }

        public override Slot GetFieldAddress(FieldInfo field)
        {
            return DefaultHostUtility.GetFieldAddressOfString(this, field);
        }

        public override void SetField(Slot value, FieldInfo field)
        {
            throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
        }
    }
}
