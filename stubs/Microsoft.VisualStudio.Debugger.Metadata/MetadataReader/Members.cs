// Stands in for the member classes of Microsoft.MetadataReader (the debugger's metadata reader, LMR):
// methods, constructors, fields, properties, events and parameters read from metadata. A method is named by
// its module, its MethodDef token and the type and method arguments it is instantiated over, as LMR does;
// System.Reflection.MetadataLoadContext does the reading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Adds;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.MetadataReader
{
    /// <summary>The type and method arguments a member is instantiated over.</summary>
    public class GenericContext
    {
        public GenericContext(Metadata.Type[] typeArgs, Metadata.Type[] methodArgs)
        {
            TypeArgs = typeArgs ?? Metadata.Type.EmptyTypes;
            MethodArgs = methodArgs ?? Metadata.Type.EmptyTypes;
        }
        public Metadata.Type[] TypeArgs { get; }
        public Metadata.Type[] MethodArgs { get; }
    }

    public class MetadataOnlyMethodInfo : Metadata.MethodInfo
    {
        readonly MetadataOnlyModule m_resolver;
        readonly System.Reflection.MethodBase m_method;
        Metadata.MethodBody m_body;
        bool m_bodyRead;

        public MetadataOnlyMethodInfo(MetadataOnlyModule resolver, Token methodDef, Metadata.Type[] typeArgs, Metadata.Type[] methodArgs)
        {
            m_resolver = resolver;
            m_method = resolver.GetMethodDefinition(methodDef, DefaultUniverse.Unwrap(typeArgs), DefaultUniverse.Unwrap(methodArgs));
        }

        /// <summary>A method the runtime gives an array type (.ctor, Get, Set, Address): it has no definition to name it.</summary>
        internal MetadataOnlyMethodInfo(MetadataOnlyModule resolver, System.Reflection.MethodBase method)
        {
            m_resolver = resolver;
            m_method = method;
        }

        public static Metadata.MethodBase Create(MetadataOnlyModule resolver, Token methodDef, GenericContext context)
        {
            return resolver.Factory.CreateMethodOrConstructor(resolver, methodDef, context.TypeArgs, context.MethodArgs);
        }

        public MetadataOnlyModule Resolver { get { return m_resolver; } }
        internal System.Reflection.MethodBase UnderlyingMethod { get { return m_method; } }
        DefaultUniverse U { get { return m_resolver.Universe; } }

        public override string Name { get { return m_method.Name; } }
        public override Metadata.Type DeclaringType { get { return U.Wrap(m_method.DeclaringType); } }
        public override int MetadataToken { get { return m_method.MetadataToken; } }
        public override Metadata.Module Module { get { return m_resolver; } }
        public override Metadata.MemberTypes MemberType { get { return m_method is System.Reflection.ConstructorInfo ? Metadata.MemberTypes.Constructor : Metadata.MemberTypes.Method; } }
        public override MethodAttributes Attributes { get { return m_method.Attributes; } }
        public override CallingConventions CallingConvention { get { return m_method.CallingConvention; } }
        public override MethodImplAttributes GetMethodImplementationFlags() { return m_method.MethodImplementationFlags; }
        public override RuntimeMethodHandle MethodHandle { get { throw new InvalidOperationException("A metadata-only method has no runtime handle."); } }
        public override Metadata.Type ReturnType
        {
            get
            {
                var info = m_method as System.Reflection.MethodInfo;
                return info == null ? U.GetBuiltInType(CorElementType.Void) : U.Wrap(info.ReturnType);
            }
        }
        public override Metadata.ParameterInfo ReturnParameter
        {
            get
            {
                var info = m_method as System.Reflection.MethodInfo;
                return info == null ? null : new MetadataOnlyParameterInfo(U, info.ReturnParameter, this);
            }
        }
        public override Metadata.ParameterInfo[] GetParameters()
        {
            return m_method.GetParameters().Select(p => (Metadata.ParameterInfo)new MetadataOnlyParameterInfo(U, p, this)).ToArray();
        }
        public override bool IsGenericMethodDefinition { get { return m_method.IsGenericMethodDefinition; } }
        public override bool IsGenericMethod { get { return m_method.IsGenericMethod; } }
        public override bool ContainsGenericParameters { get { return m_method.ContainsGenericParameters; } }
        public override Metadata.Type[] GetGenericArguments() { return m_method.IsGenericMethod ? U.Wrap(m_method.GetGenericArguments()) : Metadata.Type.EmptyTypes; }
        public override Metadata.MethodInfo MakeGenericMethod(params Metadata.Type[] typeArguments)
        {
            return (Metadata.MethodInfo)U.WrapMethod(((System.Reflection.MethodInfo)m_method).MakeGenericMethod(DefaultUniverse.Unwrap(typeArguments)));
        }
        public override Metadata.MethodInfo GetGenericMethodDefinition()
        {
            return (Metadata.MethodInfo)U.WrapMethod(((System.Reflection.MethodInfo)m_method).GetGenericMethodDefinition());
        }
        public override Metadata.MethodInfo GetBaseDefinition()
        {
            var info = m_method as System.Reflection.MethodInfo;
            return info == null ? this : (Metadata.MethodInfo)U.WrapMethod(info.GetBaseDefinition());
        }
        public override Metadata.MethodBody GetMethodBody()
        {
            if (!m_bodyRead)
            {
                Metadata.MethodBody body = null;
                if (!m_resolver.Factory.TryCreateMethodBody(this, ref body))
                    body = m_resolver.HasMethodBody(m_method.MetadataToken) ? new MetadataOnlyMethodBody(this) : null;
                m_body = body;
                m_bodyRead = true;
            }
            return m_body;
        }
        public override object Invoke(object obj, Metadata.BindingFlags invokeAttr, Metadata.Binder binder, object[] parameters, CultureInfo culture)
        {
            throw new InvalidOperationException("A metadata-only method cannot be invoked; it has to be interpreted.");
        }
        public override IList<Metadata.CustomAttributeData> GetCustomAttributesData() { return U.WrapAttributes(m_method.GetCustomAttributesData()); }

        public override bool Equals(object obj)
        {
            var other = obj as MetadataOnlyMethodInfo;
            if (other == null && obj is MetadataOnlyConstructorInfo) other = ((MetadataOnlyConstructorInfo)obj).Method;
            return other != null && other.m_method.Equals(m_method);
        }
        public override int GetHashCode() { return m_method.GetHashCode(); }
        public override string ToString() { return m_method.ToString(); }
    }

    public class MetadataOnlyConstructorInfo : Metadata.ConstructorInfo
    {
        readonly MetadataOnlyMethodInfo m_method;

        public MetadataOnlyConstructorInfo(Metadata.MethodInfo method) { m_method = (MetadataOnlyMethodInfo)method; }

        internal MetadataOnlyMethodInfo Method { get { return m_method; } }

        public override string Name { get { return m_method.Name; } }
        public override Metadata.Type DeclaringType { get { return m_method.DeclaringType; } }
        public override int MetadataToken { get { return m_method.MetadataToken; } }
        public override Metadata.Module Module { get { return m_method.Module; } }
        public override MethodAttributes Attributes { get { return m_method.Attributes; } }
        public override CallingConventions CallingConvention { get { return m_method.CallingConvention; } }
        public override Metadata.ParameterInfo[] GetParameters() { return m_method.GetParameters(); }
        public override MethodImplAttributes GetMethodImplementationFlags() { return m_method.GetMethodImplementationFlags(); }
        public override RuntimeMethodHandle MethodHandle { get { return m_method.MethodHandle; } }
        public override Metadata.MethodBody GetMethodBody() { return m_method.GetMethodBody(); }
        public override bool ContainsGenericParameters { get { return m_method.ContainsGenericParameters; } }
        public override object Invoke(object obj, Metadata.BindingFlags invokeAttr, Metadata.Binder binder, object[] parameters, CultureInfo culture)
        {
            return m_method.Invoke(obj, invokeAttr, binder, parameters, culture);
        }
        public override IList<Metadata.CustomAttributeData> GetCustomAttributesData() { return m_method.GetCustomAttributesData(); }
        public override bool Equals(object obj) { return m_method.Equals(obj is MetadataOnlyConstructorInfo ? ((MetadataOnlyConstructorInfo)obj).m_method : obj); }
        public override int GetHashCode() { return m_method.GetHashCode(); }
        public override string ToString() { return m_method.ToString(); }
    }

    public class MetadataOnlyFieldInfo : Metadata.FieldInfo, IFieldInfo2
    {
        readonly DefaultUniverse m_universe;
        readonly FieldInfo m_field;

        internal MetadataOnlyFieldInfo(DefaultUniverse universe, FieldInfo field)
        {
            m_universe = universe;
            m_field = field;
        }

        public override string Name { get { return m_field.Name; } }
        public override Metadata.Type DeclaringType { get { return m_universe.Wrap(m_field.DeclaringType); } }
        public override int MetadataToken { get { return m_field.MetadataToken; } }
        public override Metadata.Module Module { get { return m_universe.WrapModule(m_field.Module); } }
        public override Metadata.Type FieldType { get { return m_universe.Wrap(m_field.FieldType); } }
        public override FieldAttributes Attributes { get { return m_field.Attributes; } }
        public override object GetRawConstantValue() { return m_field.GetRawConstantValue(); }
        public override IList<Metadata.CustomAttributeData> GetCustomAttributesData() { return m_universe.WrapAttributes(m_field.GetCustomAttributesData()); }

        public byte[] GetRvaField()
        {
            return m_universe.WrapModule(m_field.Module).GetFieldRvaData(m_field);
        }

        public override bool Equals(object obj) { var other = obj as MetadataOnlyFieldInfo; return other != null && other.m_field.Equals(m_field); }
        public override int GetHashCode() { return m_field.GetHashCode(); }
        public override string ToString() { return m_field.ToString(); }
    }

    public class MetadataOnlyPropertyInfo : Metadata.PropertyInfo
    {
        readonly DefaultUniverse m_universe;
        readonly PropertyInfo m_property;

        internal MetadataOnlyPropertyInfo(DefaultUniverse universe, PropertyInfo property)
        {
            m_universe = universe;
            m_property = property;
        }

        public override string Name { get { return m_property.Name; } }
        public override Metadata.Type DeclaringType { get { return m_universe.Wrap(m_property.DeclaringType); } }
        public override int MetadataToken { get { return m_property.MetadataToken; } }
        public override PropertyAttributes Attributes { get { return m_property.Attributes; } }
        public override Metadata.MethodInfo GetGetMethod(bool nonPublic) { return (Metadata.MethodInfo)m_universe.WrapMethod(m_property.GetGetMethod(nonPublic)); }
        public override Metadata.MethodInfo GetSetMethod(bool nonPublic) { return (Metadata.MethodInfo)m_universe.WrapMethod(m_property.GetSetMethod(nonPublic)); }
        public override IList<Metadata.CustomAttributeData> GetCustomAttributesData() { return m_universe.WrapAttributes(m_property.GetCustomAttributesData()); }
        public override bool Equals(object obj) { var other = obj as MetadataOnlyPropertyInfo; return other != null && other.m_property.Equals(m_property); }
        public override int GetHashCode() { return m_property.GetHashCode(); }
        public override string ToString() { return m_property.ToString(); }
    }


    public class MetadataOnlyParameterInfo : Metadata.ParameterInfo
    {
        readonly DefaultUniverse m_universe;
        readonly ParameterInfo m_parameter;
        readonly Metadata.MemberInfo m_member;

        internal MetadataOnlyParameterInfo(DefaultUniverse universe, ParameterInfo parameter, Metadata.MemberInfo member)
        {
            m_universe = universe;
            m_parameter = parameter;
            m_member = member;
        }

        public override Metadata.Type ParameterType { get { return m_universe.Wrap(m_parameter.ParameterType); } }
        public override string Name { get { return m_parameter.Name; } }
        public override ParameterAttributes Attributes { get { return m_parameter.Attributes; } }
        public override int MetadataToken { get { return m_parameter.MetadataToken; } }
        public override IList<Metadata.CustomAttributeData> GetCustomAttributesData() { return m_universe.WrapAttributes(m_parameter.GetCustomAttributesData()); }
    }
}
