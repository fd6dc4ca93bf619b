using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>What kind of object a debugger value holds, by its type in the code where the debugger broke.</summary>
    public static class IDataValueExtensions
    {
        /// <summary>
        /// An array or another enumerable, not a string. Where the type is not known there, a value whose members the
        /// debugger shows by index ("[0]") is one.
        /// </summary>
        public static bool IsCollection(this IDataValue value)
        {
            var type = value.GetConcreteType() ?? value.GetDeclaredType();
            if (type != null)
            {
                return type.TypeKind == TypeKind.Array ||
                       type.SpecialType != SpecialType.System_String && (type.Is(typeof(IEnumerable)) || type.ImplementsInterface(typeof(IEnumerable)));
            }
            return value.HasDataMembers && DebuggerNameAndValueStringParser.IsCollectionIndex(value.DataMembers.First().DisplayName);
        }

        /// <summary>The object of a method written with <c>yield</c>: the compiler names its class <c>&lt;Method&gt;d__N</c>.</summary>
        public static bool IsMethodIterator(this IDataValue value)
        {
            var typeName = value.ConcreteTypeReference ?? string.Empty;
            return typeName.Contains(">d__");
        }

        /// <summary>A value written as a literal: a string, a primitive, a decimal or an enum.</summary>
        public static bool IsStringOrPrimitiveOrDecimalOrEnum(this IDataValue value)
        {
            var type = value.GetConcreteType() ?? value.GetDeclaredType();
            return type != null
                ? type.SpecialType == SpecialType.System_String || type.SpecialType == SpecialType.System_Decimal || type.TypeKind == TypeKind.Enum || type.IsPrimitive()
                : value.IsPrimitive;
        }

        public static bool IsIDictionary(this IDataValue value)
        {
            var type = value.GetConcreteType() ?? value.GetDeclaredType();
            return type != null && (type.Is(typeof(IDictionary)) || type.ImplementsInterface(typeof(IDictionary)) ||
                                    type.OriginalDefinition.Is(typeof(IDictionary<,>)) || type.ImplementsInterface(typeof(IDictionary<,>)));
        }
    }
}
