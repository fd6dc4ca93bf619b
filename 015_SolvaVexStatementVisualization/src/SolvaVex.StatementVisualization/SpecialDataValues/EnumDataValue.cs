using System;
using System.Globalization;
using System.Linq;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.StatementVisualization.SpecialDataValues
{
    /// <summary>
    /// An enum value that the statement visualization computed by itself (a cast to an enum, an operator on enums).
    /// It is rendered as the debugger renders enums: "Ns.MyEnum.A", "Ns.MyEnum.A | Ns.MyEnum.B" for flags, "(Ns.MyEnum)5" otherwise.
    /// </summary>
    public class EnumDataValue : PrimitiveDataValue
    {
        private readonly INamedTypeSymbol _enumType;

        public EnumDataValue(INamedTypeSymbol enumType, object value, string name)
            : base(value, name)
        {
            _enumType = enumType;
        }

        public override string ConcreteTypeReference => _enumType.ToDisplayString();

        public override IDataValue ChangeDisplayName(string newName)
        {
            return new EnumDataValue(_enumType, PrimitiveValue, newName);
        }

        public override IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue)
        {
            return this;
        }

        public override string ToString()
        {
            if (PrimitiveValue == null)
                return "null";

            var typeName = _enumType.ToDisplayString();
            var bits = ToBits(PrimitiveValue);
            var members = _enumType.GetMembers().OfType<IFieldSymbol>().Where(f => f.HasConstantValue).ToList();

            var exactMember = members.FirstOrDefault(m => ToBits(m.ConstantValue) == bits);
            if (exactMember != null)
                return typeName + "." + exactMember.Name;

            if (bits != 0 && _enumType.GetAttributes().Any(a => a.AttributeClass?.ToDisplayString() == typeof(FlagsAttribute).FullName))
            {
                var remaining = bits;
                var flags = members.Where(m => ToBits(m.ConstantValue) != 0)
                    .OrderByDescending(m => ToBits(m.ConstantValue))
                    .Where(m =>
                    {
                        var memberBits = ToBits(m.ConstantValue);
                        if ((remaining & memberBits) != memberBits)
                            return false;
                        remaining &= ~memberBits;
                        return true;
                    })
                    .ToList();

                if (remaining == 0)
                    return string.Join(" | ", flags.AsEnumerable().Reverse().Select(m => typeName + "." + m.Name));
            }

            return "(" + typeName + ")" + Convert.ToString(PrimitiveValue, CultureInfo.InvariantCulture);
        }

        private static ulong ToBits(object value)
        {
            return value is ulong unsigned ? unsigned : unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
    }
}
