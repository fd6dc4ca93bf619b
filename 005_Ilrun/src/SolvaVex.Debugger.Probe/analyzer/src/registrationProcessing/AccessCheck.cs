/*
 * Decides whether code in one type may see another type or a method, using the accessibility flags
 * of debugger metadata types. IsTypeVisibleTo walks out through the enclosing types of a nested
 * type and checks each nested flag against its declaring type. A top-level non-public type is
 * visible within the same assembly or through InternalsVisibleToAttribute. IsMethodVisibleTo first
 * requires the declaring type to be visible, then maps the method's access flags onto three
 * helpers. The private helper matches the declaring type along the caller's enclosing chain, the
 * protected helper also walks base types, and the internal helper compares assemblies before
 * reading the attribute.
 */
using System.Diagnostics;
using System.Reflection.Adds;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
namespace Ilrun
{
    internal static class AccessCheck
    {
        internal static bool IsTypeVisibleTo(Type targetType, Type type)
        {
            if (type.IsNested)
            {
                // A nested type is reachable only if every enclosing type is, so the recursion
                // climbs to the top-level type before the nested flag is considered.
                if (!IsTypeVisibleTo(targetType, type.DeclaringType))
                    return false;

                if (type.IsNestedPublic)
                    return true;
                if (type.IsNestedPrivate)
                    return ArePrivateMembersVisibleTo(targetType, type.DeclaringType);
                if (type.IsNestedAssembly)
                    return AreInternalMembersVisibleTo(targetType, type.DeclaringType);
                if (type.IsNestedFamANDAssem)
                    return AreInternalMembersVisibleTo(targetType, type.DeclaringType) && AreProtectedMembersVisibleTo(targetType, type.DeclaringType);
                if (type.IsNestedFamily)
                    return AreProtectedMembersVisibleTo(targetType, type.DeclaringType);
                if (type.IsNestedFamORAssem)
                    return AreInternalMembersVisibleTo(targetType, type.DeclaringType) || AreProtectedMembersVisibleTo(targetType, type.DeclaringType);

                // Any nested flag not matched above is treated as visible.
                return true;
            }

            if (type.IsPublic)
                return true;

            // A non-public top-level type is visible to any type in the same assembly.
            Assembly assemblyToCheck = targetType.Assembly;
            Assembly assemblyWithClass = type.Assembly;
            if (assemblyToCheck.Equals(assemblyWithClass))
                return true;

            return AreInternalsVisibleTo(assemblyToCheck, assemblyWithClass);
        }

        internal static bool IsMethodVisibleTo(Type targetType, MethodInfo method)
        {
            if (!IsTypeVisibleTo(targetType, method.DeclaringType))
                return false;
            if (method.IsPublic) return true;
            if (method.IsPrivate) return ArePrivateMembersVisibleTo(targetType, method.DeclaringType);
            if (method.IsFamily) return AreProtectedMembersVisibleTo(targetType, method.DeclaringType);
            if (method.IsFamilyAndAssembly) return AreProtectedMembersVisibleTo(targetType, method.DeclaringType) && AreInternalMembersVisibleTo(targetType, method.DeclaringType);
            if (method.IsFamilyOrAssembly) return AreProtectedMembersVisibleTo(targetType, method.DeclaringType) || AreInternalMembersVisibleTo(targetType, method.DeclaringType);
            if (method.IsAssembly) return AreInternalMembersVisibleTo(targetType, method.DeclaringType);

            return true;
        }
        internal static bool ArePrivateMembersVisibleTo(Type typeToCheck, Type typeWithPrivateAttribs)
        {
            // Walks the caller and each type enclosing it, so a nested type sees its outer types'
            // private members; types are matched by module plus metadata token rather than by
            // object identity.
            for (Type compareType = typeToCheck; compareType != null; compareType = compareType.DeclaringType)
            {
                if (compareType.Module.Equals(typeWithPrivateAttribs.Module) &&
                    compareType.MetadataToken == typeWithPrivateAttribs.MetadataToken)
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool AreProtectedMembersVisibleTo(Type typeToCheck, Type typeWithProtectedAttribs)
        {
            // Anything that can see private members can also see protected ones.
            if (ArePrivateMembersVisibleTo(typeToCheck, typeWithProtectedAttribs))
            {
                return true;
            }

            // Walks the caller's base-type chain, so a type deriving from the declaring type sees
            // its protected members.
            for (Type compareType = typeToCheck; compareType != null; compareType = compareType.BaseType)
            {
                if (compareType.Module.Equals(typeWithProtectedAttribs.Module) &&
                    compareType.MetadataToken == typeWithProtectedAttribs.MetadataToken)
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool AreInternalMembersVisibleTo(Type typeToCheck, Type typeWithInternalAttribs)
        {
            Assembly assemblyToCheck = typeToCheck.Assembly;
            Assembly assemblyWithAttribs = typeWithInternalAttribs.Assembly;
            if (assemblyToCheck.Equals(assemblyWithAttribs))
            {
                return true;
            }

            return AreInternalsVisibleTo(assemblyToCheck, assemblyWithAttribs);
        }

        internal static bool AreInternalsVisibleTo(Assembly targetAssembly, Assembly assemblyWithInternals)
        {
            // Reads attribute data without constructing the attributes and matches the
            // InternalsVisibleTo type by exact ordinal full name.
            foreach (var attrib in assemblyWithInternals.GetCustomAttributesData())
            {
                if (string.Equals(attrib.Constructor.DeclaringType.FullName, "System.Runtime.CompilerServices.InternalsVisibleToAttribute", System.StringComparison.Ordinal))
                {
                    string otherAssemblyName = null;
                    foreach (var argument in attrib.ConstructorArguments)
                    {
                        // Only the first constructor argument whose raw element type is String is
                        // taken as the friend assembly name.
                        if (Utility.GetRawElementType(argument.ArgumentType) != CorElementType.String)
                            continue;
                        otherAssemblyName = argument.Value as string;
                        break;
                    }

                    // An attribute with no string argument is skipped; otherwise the caller's
                    // assembly name must match the named friend assembly.
                    if (otherAssemblyName != null &&
                        AssemblyName.ReferenceMatchesDefinition(targetAssembly.GetName(), new AssemblyName(otherAssemblyName)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
