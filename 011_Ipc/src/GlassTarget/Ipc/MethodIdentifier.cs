/*
 * Describes a method by its declaring type's namespace, name and full name plus the method name.
 * It is built either from reflection data or from the mutable wire DTO.
 */
using System.Reflection;

namespace SolvaVex.GlassTarget.Ipc
{
    public class MethodIdentifier
    {
        public string TypeNamespace { get; }
        public string TypeName { get; }
        public string TypeFullName { get; }
        public string MethodName { get; }

        /// <summary>
        /// Expects a method declared on a type, because DeclaringType is null for module-level
        /// methods.
        /// </summary>
        public MethodIdentifier(MethodInfo methodInfo)
        {
            TypeNamespace = methodInfo.DeclaringType.Namespace;
            TypeName = methodInfo.DeclaringType.Name;
            TypeFullName = methodInfo.DeclaringType.FullName;
            MethodName = methodInfo.Name;
        }

        public MethodIdentifier(MethodIdentifierDto dto)
        {
            TypeNamespace = dto.TypeNamespace;
            TypeName = dto.TypeName;
            TypeFullName = dto.TypeFullName;
            MethodName = dto.MethodName;
        }
    }
}
