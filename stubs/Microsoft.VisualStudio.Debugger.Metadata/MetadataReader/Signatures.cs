// Part of the stand-in for the debugger's metadata reader (LMR): decodes signature blobs with
// System.Reflection.Metadata, into MetadataLoadContext types (TypeProvider) or into comparable shapes that name
// generic parameters by position (ShapeProvider), which is how member references are matched to definitions.
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection.Metadata;

namespace Microsoft.MetadataReader
{
    internal sealed class SignatureContext
    {
        public SignatureContext(System.Type[] typeArgs, System.Type[] methodArgs)
        {
            TypeArgs = typeArgs;
            MethodArgs = methodArgs;
        }
        public System.Type[] TypeArgs { get; }
        public System.Type[] MethodArgs { get; }
    }

    internal sealed class TypeProvider : ISignatureTypeProvider<System.Type, SignatureContext>
    {
        readonly MetadataOnlyModule m_module;

        public TypeProvider(MetadataOnlyModule module) { m_module = module; }

        public System.Type GetPrimitiveType(PrimitiveTypeCode typeCode)
        {
            return m_module.Universe.GetCoreType((System.Reflection.Adds.CorElementType)(byte)typeCode);
        }
        public System.Type GetTypeFromDefinition(System.Reflection.Metadata.MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind)
        {
            return m_module.ResolveTypeHandle(handle, null);
        }
        public System.Type GetTypeFromReference(System.Reflection.Metadata.MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
        {
            return m_module.ResolveTypeReference(handle);
        }
        public System.Type GetTypeFromSpecification(System.Reflection.Metadata.MetadataReader reader, SignatureContext context, TypeSpecificationHandle handle, byte rawTypeKind)
        {
            return m_module.ResolveTypeHandle(handle, context);
        }
        public System.Type GetSZArrayType(System.Type elementType) { return elementType.MakeArrayType(); }
        public System.Type GetArrayType(System.Type elementType, ArrayShape shape) { return elementType.MakeArrayType(shape.Rank); }
        public System.Type GetByReferenceType(System.Type elementType) { return elementType.MakeByRefType(); }
        public System.Type GetPointerType(System.Type elementType) { return elementType.MakePointerType(); }
        public System.Type GetGenericInstantiation(System.Type genericType, ImmutableArray<System.Type> typeArguments) { return genericType.MakeGenericType(typeArguments.ToArray()); }
        public System.Type GetGenericTypeParameter(SignatureContext context, int index)
        {
            if (context == null || context.TypeArgs == null || index >= context.TypeArgs.Length)
                throw new ArgumentException("The signature names type parameter !" + index + " but no type arguments were given.");
            return context.TypeArgs[index];
        }
        public System.Type GetGenericMethodParameter(SignatureContext context, int index)
        {
            if (context == null || context.MethodArgs == null || index >= context.MethodArgs.Length)
                throw new ArgumentException("The signature names method type parameter !!" + index + " but no method type arguments were given.");
            return context.MethodArgs[index];
        }
        public System.Type GetFunctionPointerType(MethodSignature<System.Type> signature) { return m_module.Universe.GetCoreType(System.Reflection.Adds.CorElementType.IntPtr); }
        public System.Type GetModifiedType(System.Type modifier, System.Type unmodifiedType, bool isRequired) { return unmodifiedType; }
        public System.Type GetPinnedType(System.Type elementType) { return elementType; }
    }

    /// <summary>Spells a signature's types as strings in which generic parameters are !n and !!n, so a reference's
    /// signature can be compared with a definition's.</summary>
    internal sealed class ShapeProvider : ISignatureTypeProvider<string, object>
    {
        readonly MetadataOnlyModule m_module;

        public ShapeProvider(MetadataOnlyModule module) { m_module = module; }

        public string GetPrimitiveType(PrimitiveTypeCode typeCode) { return Spell(m_module.Universe.GetCoreType((System.Reflection.Adds.CorElementType)(byte)typeCode)); }
        public string GetTypeFromDefinition(System.Reflection.Metadata.MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) { return Spell(m_module.ResolveTypeHandle(handle, null)); }
        public string GetTypeFromReference(System.Reflection.Metadata.MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind) { return Spell(m_module.ResolveTypeReference(handle)); }
        public string GetTypeFromSpecification(System.Reflection.Metadata.MetadataReader reader, object context, TypeSpecificationHandle handle, byte rawTypeKind)
        {
            return reader.GetTypeSpecification(handle).DecodeSignature(this, context);
        }
        public string GetSZArrayType(string elementType) { return elementType + "[]"; }
        public string GetArrayType(string elementType, ArrayShape shape) { return elementType + "[" + new string(',', shape.Rank - 1) + "]"; }
        public string GetByReferenceType(string elementType) { return elementType + "&"; }
        public string GetPointerType(string elementType) { return elementType + "*"; }
        public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments) { return genericType + "<" + string.Join(",", typeArguments) + ">"; }
        public string GetGenericTypeParameter(object context, int index) { return "!" + index; }
        public string GetGenericMethodParameter(object context, int index) { return "!!" + index; }
        public string GetFunctionPointerType(MethodSignature<string> signature) { return "fnptr"; }
        public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) { return unmodifiedType; }
        public string GetPinnedType(string elementType) { return elementType; }

        /// <summary>The same spelling for a MetadataLoadContext type, as it appears in a definition.</summary>
        public static string Spell(System.Type type)
        {
            if (type.IsGenericParameter)
                return (type.DeclaringMethod != null ? "!!" : "!") + type.GenericParameterPosition;
            if (type.IsByRef) return Spell(type.GetElementType()) + "&";
            if (type.IsPointer) return Spell(type.GetElementType()) + "*";
            if (type.IsArray)
            {
                int rank = type.GetArrayRank();
                bool vector = type.GetElementType().MakeArrayType() == type;
                return Spell(type.GetElementType()) + (vector ? "[]" : "[" + new string(',', rank - 1) + "]");
            }
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return Spell(type.GetGenericTypeDefinition()) + "<" + string.Join(",", type.GetGenericArguments().Select(Spell)) + ">";
            return type.IsNested ? Spell(type.DeclaringType) + "+" + type.Name : type.FullName;
        }

        public static bool Matches(System.Reflection.MethodBase definition, MethodSignature<string> wanted)
        {
            if (definition.IsGenericMethodDefinition ? definition.GetGenericArguments().Length != wanted.GenericParameterCount : wanted.GenericParameterCount != 0)
                return false;
            System.Reflection.ParameterInfo[] parameters = definition.GetParameters();
            if (parameters.Length != wanted.ParameterTypes.Length)
                return false;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (Spell(parameters[i].ParameterType) != wanted.ParameterTypes[i]) return false;
            }
            var info = definition as System.Reflection.MethodInfo;
            string returnType = info == null ? "System.Void" : Spell(info.ReturnType);
            return returnType == wanted.ReturnType;
        }
    }
}
