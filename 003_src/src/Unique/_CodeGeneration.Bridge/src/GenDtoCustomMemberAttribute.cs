/*
 * Tags a field or property with a type that lives only in the usage metadata, since the
 * constructor stores nothing.
 */
using System;

namespace _CodeGeneration.Bridge
{
    [AttributeUsage(
        AttributeTargets.Field | AttributeTargets.Property,
        Inherited = false,
        AllowMultiple = false)]
    public sealed class GenDtoCustomMemberAttribute : Attribute
    {
        public GenDtoCustomMemberAttribute(
            Type dtoType)
        {
        }
    }
}
