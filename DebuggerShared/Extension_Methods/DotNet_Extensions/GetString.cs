using System;
using System.Linq.Expressions;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    /// <summary>The name of a property or field read by a lambda (<c>GetString.Of(() => Name)</c> gives "Name"), for change notifications.</summary>
    public static class GetString
    {
        public static string Of<T>(Expression<Func<T>> memberAccess)
        {
            Expression body = memberAccess.Body;
            if (body is UnaryExpression conversion && conversion.NodeType == ExpressionType.Convert)
            {
                body = conversion.Operand;
            }
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }
            throw new ArgumentException("The lambda must read a property or a field: " + memberAccess, nameof(memberAccess));
        }
    }
}
