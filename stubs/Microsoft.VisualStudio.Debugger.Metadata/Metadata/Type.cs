// Stands in for Microsoft.VisualStudio.Debugger.Metadata.Type of the debugger's metadata reader (LMR):
// a metadata-only type. Every member hands on to the System.Reflection.MetadataLoadContext type it wraps,
// so subclasses only say which type that is (UnderlyingMetadataType) and override what they change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Adds;
using Microsoft.MetadataReader;

namespace Microsoft.VisualStudio.Debugger.Metadata
{
    public abstract class Type : MemberInfo
    {
        public const BindingFlags DefaultLookup = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
        public static readonly Type[] EmptyTypes = new Type[0];

        /// <summary>The MetadataLoadContext type this type stands for.</summary>
        internal abstract System.Type UnderlyingMetadataType { get; }

        /// <summary>The module whose factory wraps the types and members this type hands out.</summary>
        internal abstract MetadataOnlyModule Resolver { get; }

        System.Type Inner { get { return UnderlyingMetadataType; } }
        DefaultUniverse U { get { return Resolver.Universe; } }

        public override string Name { get { return Inner.Name; } }
        public virtual string FullName { get { return Inner.FullName; } }
        public virtual string Namespace { get { return Inner.Namespace; } }
        public virtual string AssemblyQualifiedName { get { return Inner.AssemblyQualifiedName; } }
        public override MemberTypes MemberType { get { return Inner.IsNested ? MemberTypes.NestedType : MemberTypes.TypeInfo; } }
        public override Type DeclaringType { get { return U.Wrap(Inner.DeclaringType); } }
        public override int MetadataToken { get { return Inner.MetadataToken; } }
        public override Module Module { get { return U.WrapModule(Inner.Module); } }
        public virtual Assembly Assembly { get { return Module.Assembly; } }
        public virtual Type BaseType { get { return U.Wrap(Inner.BaseType); } }
        public virtual TypeAttributes Attributes { get { return Inner.Attributes; } }
        public virtual MethodBase DeclaringMethod { get { return Inner.IsGenericParameter ? U.WrapMethod(Inner.DeclaringMethod) : null; } }
        public virtual System.Runtime.InteropServices.StructLayoutAttribute StructLayoutAttribute { get { return Inner.StructLayoutAttribute; } }

        public virtual bool IsValueType { get { return Inner.IsValueType; } }
        public virtual bool IsEnum { get { return Inner.IsEnum; } }
        public virtual bool IsArray { get { return Inner.IsArray; } }
        public virtual bool IsPointer { get { return Inner.IsPointer; } }
        public virtual bool IsByRef { get { return Inner.IsByRef; } }
        public virtual bool IsPrimitive { get { return Inner.IsPrimitive; } }
        public virtual bool IsInterface { get { return Inner.IsInterface; } }
        public virtual bool IsClass { get { return Inner.IsClass; } }
        public virtual bool IsPublic { get { return Inner.IsPublic; } }
        public virtual bool IsNested { get { return Inner.IsNested; } }
        public virtual bool IsNestedPublic { get { return Inner.IsNestedPublic; } }
        public virtual bool IsNestedPrivate { get { return Inner.IsNestedPrivate; } }
        public virtual bool IsNestedFamily { get { return Inner.IsNestedFamily; } }
        public virtual bool IsNestedAssembly { get { return Inner.IsNestedAssembly; } }
        public virtual bool IsNestedFamANDAssem { get { return Inner.IsNestedFamANDAssem; } }
        public virtual bool IsNestedFamORAssem { get { return Inner.IsNestedFamORAssem; } }
        public virtual bool IsGenericType { get { return Inner.IsGenericType; } }
        public virtual bool IsGenericTypeDefinition { get { return Inner.IsGenericTypeDefinition; } }
        public virtual bool IsGenericParameter { get { return Inner.IsGenericParameter; } }
        public virtual bool ContainsGenericParameters { get { return Inner.ContainsGenericParameters; } }
        public virtual bool HasElementType { get { return Inner.HasElementType; } }
        public virtual int GenericParameterPosition { get { return Inner.GenericParameterPosition; } }
        public virtual GenericParameterAttributes GenericParameterAttributes { get { return Inner.GenericParameterAttributes; } }

        public virtual Type GetElementType() { return U.Wrap(Inner.GetElementType()); }
        public virtual int GetArrayRank() { return Inner.GetArrayRank(); }
        public virtual Type[] GetGenericArguments() { return U.Wrap(Inner.GetGenericArguments()); }
        public virtual Type GetGenericTypeDefinition() { return U.Wrap(Inner.GetGenericTypeDefinition()); }
        public virtual Type MakeGenericType(params Type[] typeArguments) { return U.Wrap(Inner.MakeGenericType(DefaultUniverse.Unwrap(typeArguments))); }
        public virtual Type MakeArrayType() { return U.Wrap(Inner.MakeArrayType()); }
        public virtual Type MakeArrayType(int rank) { return U.Wrap(Inner.MakeArrayType(rank)); }
        public virtual Type MakePointerType() { return U.Wrap(Inner.MakePointerType()); }
        public virtual Type MakeByRefType() { return U.Wrap(Inner.MakeByRefType()); }
        public virtual Type GetEnumUnderlyingType() { return U.Wrap(Inner.GetEnumUnderlyingType()); }

        public virtual Type[] GetInterfaces() { return U.Wrap(Inner.GetInterfaces()); }
        public virtual Type GetNestedType(string name, BindingFlags flags) { return U.Wrap(Inner.GetNestedType(name, DefaultUniverse.Flags(flags))); }

        public virtual MethodInfo[] GetMethods(BindingFlags flags) { return Inner.GetMethods(DefaultUniverse.Flags(flags)).Select(m => (MethodInfo)U.WrapMethod(m)).ToArray(); }
        public MethodInfo[] GetMethods() { return GetMethods(DefaultLookup); }
        public virtual MethodInfo GetMethod(string name, BindingFlags flags)
        {
            MethodInfo[] found = GetMethods(flags).Where(m => NameMatches(m.Name, name, flags)).ToArray();
            if (found.Length > 1) throw new AmbiguousMatchException(name);
            return found.FirstOrDefault();
        }
        public MethodInfo GetMethod(string name) { return GetMethod(name, DefaultLookup); }
        public virtual MethodInfo GetMethod(string name, BindingFlags flags, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return GetMethods(flags).FirstOrDefault(m => NameMatches(m.Name, name, flags) && ParametersMatch(m.GetParameters(), types));
        }
        public MethodInfo GetMethod(string name, Type[] types) { return GetMethod(name, DefaultLookup, null, types, null); }

        public virtual ConstructorInfo[] GetConstructors(BindingFlags flags) { return Inner.GetConstructors(DefaultUniverse.Flags(flags)).Select(m => (ConstructorInfo)U.WrapMethod(m)).ToArray(); }
        public ConstructorInfo[] GetConstructors() { return GetConstructors(BindingFlags.Instance | BindingFlags.Public); }
        public virtual ConstructorInfo GetConstructor(BindingFlags flags, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return GetConstructors(flags).FirstOrDefault(c => ParametersMatch(c.GetParameters(), types));
        }
        public ConstructorInfo GetConstructor(Type[] types) { return GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, types, null); }

        public virtual FieldInfo[] GetFields(BindingFlags flags) { return Inner.GetFields(DefaultUniverse.Flags(flags)).Select(f => U.WrapField(f)).ToArray(); }
        public FieldInfo[] GetFields() { return GetFields(DefaultLookup); }
        public virtual FieldInfo GetField(string name, BindingFlags flags) { return GetFields(flags).FirstOrDefault(f => NameMatches(f.Name, name, flags)); }
        public FieldInfo GetField(string name) { return GetField(name, DefaultLookup); }

        public virtual PropertyInfo[] GetProperties(BindingFlags flags) { return Inner.GetProperties(DefaultUniverse.Flags(flags)).Select(p => new MetadataOnlyPropertyInfo(U, p)).ToArray(); }
        public PropertyInfo[] GetProperties() { return GetProperties(DefaultLookup); }
        public virtual PropertyInfo GetProperty(string name, BindingFlags flags) { return GetProperties(flags).FirstOrDefault(p => NameMatches(p.Name, name, flags)); }
        public PropertyInfo GetProperty(string name) { return GetProperty(name, DefaultLookup); }


        public MemberInfo[] GetMember(string name) { return GetMember(name, DefaultLookup); }
        public virtual MemberInfo[] GetMember(string name, BindingFlags flags)
        {
            return GetMethods(flags).Cast<MemberInfo>().Concat(GetConstructors(flags)).Concat(GetFields(flags)).Concat(GetProperties(flags))
                .Where(m => NameMatches(m.Name, name, flags)).ToArray();
        }

        /// <summary>Function pointer types are read as IntPtr (see TypeProvider), so no type read here is one.</summary>
        public virtual bool IsFunctionPointer() { return false; }

        /// <summary>An interface method and the method of this type that implements it explicitly (a MethodImpl).</summary>
        public sealed class ExplicitInterfaceInfo
        {
            public ExplicitInterfaceInfo(MethodInfo interfaceMethod, MethodInfo implementationMethod)
            {
                InterfaceMethod = interfaceMethod;
                ImplementationMethod = implementationMethod;
            }
            public MethodInfo InterfaceMethod { get; }
            public MethodInfo ImplementationMethod { get; }
        }

        /// <summary>The explicit interface implementations this type declares (its MethodImpl rows).</summary>
        public virtual ExplicitInterfaceInfo[] GetExplicitInterfaceImplementations()
        {
            return Resolver.GetExplicitInterfaceImplementations(this);
        }

        public virtual bool IsAssignableFrom(Type c) { return c != null && Inner.IsAssignableFrom(c.UnderlyingMetadataType); }

        public override IList<CustomAttributeData> GetCustomAttributesData() { return U.WrapAttributes(Inner.GetCustomAttributesData()); }

        public static TypeCode GetTypeCode(Type type)
        {
            if (type == null) return TypeCode.Empty;
            if (type.IsEnum) type = type.GetEnumUnderlyingType();
            if (type.IsByRef || type.IsPointer || type.IsArray || type.IsGenericParameter || type.Namespace != "System") return TypeCode.Object;
            TypeCode code;
            return Enum.TryParse(type.Name, out code) && type.Name != "Object" && type.Name != "Empty" ? code : TypeCode.Object;
        }

        public override bool Equals(object obj)
        {
            Type other = obj as Type;
            return (object)other != null && UnderlyingMetadataType.Equals(other.UnderlyingMetadataType);
        }

        public virtual bool Equals(Type other) { return Equals((object)other); }
        public override int GetHashCode() { return UnderlyingMetadataType.GetHashCode(); }
        public override string ToString() { return Inner.ToString(); }

        static bool NameMatches(string actual, string wanted, BindingFlags flags)
        {
            return string.Equals(actual, wanted, (flags & BindingFlags.IgnoreCase) != 0 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        static bool ParametersMatch(ParameterInfo[] parameters, Type[] types)
        {
            if (types == null) return true;
            if (parameters.Length != types.Length) return false;
            for (int i = 0; i < types.Length; i++)
            {
                if (!parameters[i].ParameterType.Equals(types[i])) return false;
            }
            return true;
        }
    }
}
