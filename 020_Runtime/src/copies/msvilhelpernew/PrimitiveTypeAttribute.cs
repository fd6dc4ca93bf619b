/*
 * Field attribute describing a primitive type: its runtime type, signed and unsigned computation
 * types and equivalents, zero literal and conversion method names.
 */
namespace Ilrun
{
    using System;

    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class PrimitiveTypeAttribute : Attribute
    {
        internal PrimitiveTypeAttribute()
        {
            // Defaults hold unless the usage sets them: zero is the text 0 and the field is
            // included in generated code.
            this.Zero = "0";
            this.ExcludeFromGeneratedCode = false;
        }

        public Type RuntimeType { get; set; }

        public Type ComputationTypeSigned { get; set; }

        public Type ComputationTypeUnsigned { get; set; }

        public Type SignedEquivelent { get; set; }

        public Type UnsignedEquivelent { get; set; }

        public string Zero { get; set; }

        public bool ExcludeFromGeneratedCode { get; set; }

        public string ConvertToMethod { get; set; }

        public string ConvertFromBytes { get; set; }
    }
}
