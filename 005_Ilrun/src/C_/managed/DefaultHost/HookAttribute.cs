/*
 * Identifies a method to hook by the full name of its declaring class, its method name and,
 * optionally, the full names of its parameter types. MethodHookAttribute marks host methods.
 * HookKey instances serve as keys in hashed lookups, because Equals compares all three parts while
 * GetHashCode uses only the method name.
 */
using System;
using System.Diagnostics;
using System.Text;

using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
/// <summary>
/// Used to mark methods to run instead of the actual methods.
/// Usage: Decorate any method in a class that's passed to Ilrun.exe's /testhost or /hostdll parameter.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
[DebuggerDisplay("{DebuggerDisplay()}")]
sealed class MethodHookAttribute : Attribute
{
}

// This is the trimmed down version which is serializable from the VM to the debugging process.
class HookKey
{
    internal HookKey(String className, String methodName)
    {
        this.ClassName = className;
        this.MethodName = methodName;
    }

    internal HookKey() { } // needed for serialization

    /// <summary>
    /// For a generic declaring type, the name of its generic type definition is used, so every
    /// instantiation of that type produces the same ClassName.
    /// </summary>
    internal HookKey(MethodBase method)
    {
        this.MethodName = method.Name;
        Microsoft.VisualStudio.Debugger.Metadata.Type type = method.DeclaringType;
        if (type.IsGenericType)
        {
            this.ClassName = type.GetGenericTypeDefinition().FullName;
        }
        else
        {
            this.ClassName = method.DeclaringType.FullName;
        }
    }

    /// <summary>
    /// When fSpecifyOverload is false, ParameterTypesForOverloadsToHook stays null, and Equals then
    /// treats this key as different from any key that does list parameter types.
    /// </summary>
    internal HookKey(MethodBase method, Boolean fSpecifyOverload) : this(method) // chain to the other constructor, then specify overloads
    {
        if (fSpecifyOverload)
        {
            var parameters = method.GetParameters();
            this.ParameterTypesForOverloadsToHook = new String[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                this.ParameterTypesForOverloadsToHook[i] = parameters[i].ParameterType.FullName;
            }
        }
    }

    private String DebuggerDisplay()
    {
        return String.Format("{0}.{1}{2}", ClassName, MethodName, this.GetOverloadString());
    }

    /// <summary>
    /// Returns an empty string when no overload is specified; for parameter types "System.Int32"
    /// and "System.String" it returns "(System.Int32,System.String)".
    /// </summary>
    String GetOverloadString()
    {
        if (this.ParameterTypesForOverloadsToHook == null)
        {
            return "";
        }
        var sb = new StringBuilder();
        sb.Append("(");
        bool first = true;
        foreach (var par in ParameterTypesForOverloadsToHook)
        {
            if (first)
            {
                first = false;
            }
            else
            {
                sb.Append(",");
            }
            sb.Append(par);
        }
        sb.Append(")");
        return sb.ToString();
    }

    internal String ClassName { get; set; }
    internal String MethodName { get; set; }
    internal String[] ParameterTypesForOverloadsToHook { get; set; }

    public override bool Equals(object obj)
    {
        var rhsKey = obj as HookKey;
        if (rhsKey == null)
        {
            return false;
        }
        // The names are compared with string.Equals, which is ordinal and case-sensitive.
        return
            this.MethodName.Equals(rhsKey.MethodName) &&
            this.ClassName.Equals(rhsKey.ClassName) &&
            AreArraysEqual(this.ParameterTypesForOverloadsToHook, rhsKey.ParameterTypesForOverloadsToHook); // may be null
    }

    /// <summary>
    /// Equal keys always share a MethodName, so this hash stays consistent with Equals, though
    /// overloads and same-named methods in other classes fall into one bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return MethodName.GetHashCode();
    }

    static bool AreArraysEqual<T>(T[] a1, T[] a2) where T : class
    {
        // The first check rejects the case where exactly one array is null; the reference check
        // then accepts both null or the same array.
        if (a1 == null != (a2 == null))
        {
            return false;
        }
        if (a1 == a2)
        {
            return true;
        }

        // Here, both are != null
        if (a1.Length != a2.Length)
        {
            return false;
        }
        for (int i = 0; i < a1.Length; i++)
        {
            T e1 = a1[i];
            T e2 = a2[i];

            // Null elements match only other nulls; non-null elements are compared with Equals.
            if ((e1 == null) != (e2 == null))
            {
                return false;
            }
            if (e1 != null || e2 != null)
            {
                if (!e1.Equals(e2))
                {
                    return false;
                }
            }
        }
        return true;
    }
} // HookKey
} // namespace Ilrun
