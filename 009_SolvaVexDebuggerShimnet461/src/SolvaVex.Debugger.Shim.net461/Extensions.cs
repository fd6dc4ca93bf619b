/*
 * Builds a display name for a reflected member, such as "Ns.Foo.Bar" for a property or
 * "Ns.Foo.ToString()" for a method.
 */
using System.Reflection;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public static class Extensions
    {
        public static string ToFullyQualifiedName(this MemberInfo memberInfo)
        {
            string memberName = memberInfo.Name;
            if (memberInfo is MethodInfo)
                memberName += "()";
            return memberInfo.DeclaringType == null ? memberName : $"{memberInfo.DeclaringType.FullName}.{memberName}";
        }
    }
}
