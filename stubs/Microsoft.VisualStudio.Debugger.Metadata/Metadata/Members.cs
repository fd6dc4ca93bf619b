// Stands in for the member classes of Microsoft.VisualStudio.Debugger.Metadata (the debugger's metadata reader,
// LMR): MethodBase, MethodInfo, ConstructorInfo, FieldInfo, PropertyInfo, EventInfo, ParameterInfo and Binder.
// Abstract where the interpreter subclasses them (RuntimeAddedMethodInfo), the rest derived as System.Reflection does.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Microsoft.VisualStudio.Debugger.Metadata
{
    public abstract class MethodBase : MemberInfo
    {
        public abstract MethodAttributes Attributes { get; }
        public abstract ParameterInfo[] GetParameters();
        public abstract MethodImplAttributes GetMethodImplementationFlags();
        public abstract System.RuntimeMethodHandle MethodHandle { get; }
        public abstract object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture);

        public virtual System.Reflection.CallingConventions CallingConvention { get { return System.Reflection.CallingConventions.Standard; } }
        public virtual MethodBody GetMethodBody() { return null; }
        public virtual Type[] GetGenericArguments() { return Type.EmptyTypes; }
        public virtual bool IsGenericMethodDefinition { get { return false; } }
        public virtual bool IsGenericMethod { get { return IsGenericMethodDefinition || GetGenericArguments().Length > 0; } }
        public virtual bool ContainsGenericParameters { get { return DeclaringType != null && DeclaringType.ContainsGenericParameters; } }

        public bool IsStatic { get { return (Attributes & MethodAttributes.Static) != 0; } }
        public bool IsVirtual { get { return (Attributes & MethodAttributes.Virtual) != 0; } }
        public bool IsAbstract { get { return (Attributes & MethodAttributes.Abstract) != 0; } }
        public bool IsFinal { get { return (Attributes & MethodAttributes.Final) != 0; } }
        public bool IsPublic { get { return (Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Public; } }
        public bool IsPrivate { get { return (Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Private; } }
        public bool IsFamily { get { return (Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Family; } }
        public bool IsAssembly { get { return (Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Assembly; } }
        public bool IsFamilyOrAssembly { get { return (Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.FamORAssem; } }
        public bool IsFamilyAndAssembly { get { return (Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.FamANDAssem; } }
        public bool IsConstructor { get { return this is ConstructorInfo && (Attributes & MethodAttributes.RTSpecialName) != 0; } }

        /// <summary>"Namespace.Type.Name".</summary>
        public virtual string FullName { get { return DeclaringType == null ? Name : DeclaringType.FullName + "." + Name; } }

        public object Invoke(object obj, object[] parameters) { return Invoke(obj, BindingFlags.Default, null, parameters, null); }
    }

    public abstract class MethodInfo : MethodBase
    {
        protected MethodInfo() { }
        public override MemberTypes MemberType { get { return MemberTypes.Method; } }
        public abstract Type ReturnType { get; }
        public virtual ParameterInfo ReturnParameter { get { throw new InvalidOperationException(); } }
        public abstract MethodInfo GetBaseDefinition();
        public virtual MethodInfo MakeGenericMethod(params Type[] typeArguments) { throw new InvalidOperationException(Name + " is not a generic method definition."); }
        public virtual MethodInfo GetGenericMethodDefinition() { throw new InvalidOperationException(Name + " is not a generic method."); }
    }

    public abstract class ConstructorInfo : MethodBase
    {
        public static readonly string ConstructorName = ".ctor";
        public static readonly string TypeConstructorName = ".cctor";
        public override MemberTypes MemberType { get { return MemberTypes.Constructor; } }
    }

    public abstract class FieldInfo : MemberInfo
    {
        public override MemberTypes MemberType { get { return MemberTypes.Field; } }
        public abstract Type FieldType { get; }
        public abstract FieldAttributes Attributes { get; }
        public abstract object GetRawConstantValue();
        public virtual object GetValue(object obj) { throw new InvalidOperationException("A metadata-only field has no value; only literal fields have one (GetRawConstantValue)."); }
        public bool IsStatic { get { return (Attributes & FieldAttributes.Static) != 0; } }
        public bool IsPublic { get { return (Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Public; } }
        public bool IsPrivate { get { return (Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Private; } }
    }

    public abstract class PropertyInfo : MemberInfo
    {
        public override MemberTypes MemberType { get { return MemberTypes.Property; } }
        public abstract PropertyAttributes Attributes { get; }
        public abstract MethodInfo GetGetMethod(bool nonPublic);
        public abstract MethodInfo GetSetMethod(bool nonPublic);
        public MethodInfo GetGetMethod() { return GetGetMethod(false); }
        public MethodInfo GetSetMethod() { return GetSetMethod(false); }
    }

    public abstract class EventInfo : MemberInfo
    {
        public override MemberTypes MemberType { get { return MemberTypes.Event; } }
    }

    public abstract class ParameterInfo
    {
        public abstract Type ParameterType { get; }
        public abstract string Name { get; }
        public abstract ParameterAttributes Attributes { get; }
        public virtual int MetadataToken { get { return 0; } }
        public virtual System.Collections.Generic.IList<CustomAttributeData> GetCustomAttributesData() { return new CustomAttributeData[0]; }
        public override string ToString() { return ParameterType + " " + Name; }
    }

    /// <summary>Selects a member among candidates; metadata-only members are never bound by the runtime binder.</summary>
    public abstract class Binder
    {
    }
}
