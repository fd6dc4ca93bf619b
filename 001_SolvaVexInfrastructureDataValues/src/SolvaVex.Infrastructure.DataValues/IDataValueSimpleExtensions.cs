/*
 * Helpers for reading data values: indexing into array members, reading booleans through their
 * text, and shortening qualified enum names in display text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolvaVex.Infrastructure.DataValues
{
    public static class IDataValueSimpleExtensions
    {
        public static IDataValue GetArrayElement(this IDataValue value, IDataValue[] indices)
        {
            if (indices.Length == 1)
            {
                // Only a boxed int index is accepted; any other primitive, such as a long 2,
                // becomes -1 and gives null, as does any index list whose length is not one.
                int index = indices.First().PrimitiveValue as int? ?? -1;
                var members = value.DataMembers;
                if (index >= 0 && index < members.Count)
                {
                    return members[index];
                }
            }

            return null;
        }

        public static bool? GetBooleanValue(this IDataValue value)
        {
            if (value.IsBoolean())
            {
                // Relies on the display text: only exactly "true" gives true, so "True" gives
                // false.
                return value.ToString() == "true";
            }
            return null;
        }
        public static bool IsBoolean(this IDataValue value)
        {
            return value.ConcreteTypeReference == "bool" || value.ConcreteTypeReference == typeof(bool).FullName;
        }

        public static string TrimEnumNames(this string valueAsText)
        {
            // Each dotted run of word characters keeps only its last segment, e.g. "Color.Red |
            // Flags.A" becomes "Red | A"; numbers such as 3.5 are shortened the same way, to 5.
            return Regex.Replace(valueAsText, @"(\w+\.)+(?<EnumMember>\w+)", match => match.Groups["EnumMember"].Value);
        }
    }
}
