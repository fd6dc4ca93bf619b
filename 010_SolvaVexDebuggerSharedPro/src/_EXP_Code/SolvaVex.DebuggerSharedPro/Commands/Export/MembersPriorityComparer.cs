/*
 * Orders a parent's child debug values so properties come first, then more accessible members, and
 * treats children of anonymous types and collections as equal.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class MembersPriorityComparer : IComparer<DebugValue>
    {
        public static readonly MembersPriorityComparer Instance = new MembersPriorityComparer();
        public int Compare(DebugValue x, DebugValue y)
        {
            if (x.Parent.IsInstanceOfAnonymousType || x.Parent.IsCollection())
                return 0;
            // Nullable parents are resolved to their underlying type, and children are matched to
            // members by display name.
            var members = (x.Parent.GetConcreteType().GetUnderlyingTypeIfNullable() ?? x.Parent.GetConcreteType()).GetMembers();
            var left = members.FirstOrDefault(m => m.Name == x.DisplayName);
            var right = members.FirstOrDefault(m => m.Name == y.DisplayName);
            // A property ranks before anything else, including a child with no matching member.
            if (left is IPropertySymbol && !(right is IPropertySymbol))
                return -1;
            if (right is IPropertySymbol && !(left is IPropertySymbol))
                return 1;
            if (left == null || right == null)
                return 0;
            // The operands are reversed so wider access sorts first: a public left against a
            // private right returns a negative value.
            return right.DeclaredAccessibility.CompareTo(left.DeclaredAccessibility);
        }
    }
}
