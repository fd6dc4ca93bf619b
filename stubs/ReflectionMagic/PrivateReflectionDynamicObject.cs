// Stand-in for the ReflectionMagic library (not served by the package registry here):
// the dynamic wrapper that reads and writes fields and properties and calls methods of any visibility.
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace ReflectionMagic
{
    public class PrivateReflectionDynamicObject : DynamicObject
    {
        private const BindingFlags InstanceMembers =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public PrivateReflectionDynamicObject(object realObject)
        {
            RealObject = realObject;
        }

        public object RealObject { get; }

        internal static object WrapObjectIfNeeded(object o)
        {
            if (o == null || o is string || o is decimal || o.GetType().IsPrimitive || o.GetType().IsEnum ||
                o is PrivateReflectionDynamicObject)
            {
                return o;
            }

            return new PrivateReflectionDynamicObject(o);
        }

        private static object Unwrap(object o)
        {
            return o is PrivateReflectionDynamicObject wrapper ? wrapper.RealObject : o;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (binder.Name == nameof(RealObject))
            {
                result = RealObject;
                return true;
            }

            for (var type = RealObject.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(binder.Name, InstanceMembers);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    result = WrapObjectIfNeeded(property.GetValue(RealObject));
                    return true;
                }

                var field = type.GetField(binder.Name, InstanceMembers);
                if (field != null)
                {
                    result = WrapObjectIfNeeded(field.GetValue(RealObject));
                    return true;
                }
            }

            throw new MissingMemberException(RealObject.GetType().FullName, binder.Name);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            value = Unwrap(value);
            for (var type = RealObject.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(binder.Name, InstanceMembers);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(RealObject, value);
                    return true;
                }

                var field = type.GetField(binder.Name, InstanceMembers);
                if (field != null)
                {
                    field.SetValue(RealObject, value);
                    return true;
                }
            }

            throw new MissingMemberException(RealObject.GetType().FullName, binder.Name);
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var arguments = args.Select(Unwrap).ToArray();
            for (var type = RealObject.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(InstanceMembers).FirstOrDefault(m => m.Name == binder.Name && Accepts(m, arguments));
                if (method != null)
                {
                    result = WrapObjectIfNeeded(method.Invoke(RealObject, arguments));
                    return true;
                }
            }

            throw new MissingMethodException(RealObject.GetType().FullName, binder.Name);
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            var arguments = indexes.Select(Unwrap).ToArray();
            for (var type = RealObject.GetType(); type != null; type = type.BaseType)
            {
                var indexer = type.GetProperties(InstanceMembers).FirstOrDefault(p => Accepts(p.GetGetMethod(true), arguments));
                if (indexer != null && indexer.GetIndexParameters().Length > 0)
                {
                    result = WrapObjectIfNeeded(indexer.GetValue(RealObject, arguments));
                    return true;
                }
            }

            throw new MissingMemberException(RealObject.GetType().FullName, "Item");
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.Type.IsInstanceOfType(RealObject))
            {
                result = RealObject;
                return true;
            }

            result = Convert.ChangeType(RealObject, binder.Type);
            return true;
        }

        public override string ToString()
        {
            return RealObject.ToString();
        }

        private static bool Accepts(MethodBase method, object[] arguments)
        {
            if (method == null)
            {
                return false;
            }

            var parameters = method.GetParameters();
            if (parameters.Length != arguments.Length)
            {
                return false;
            }

            for (var i = 0; i < parameters.Length; i++)
            {
                var parameterType = parameters[i].ParameterType;
                if (arguments[i] == null ? parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null
                                         : !parameterType.IsInstanceOfType(arguments[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
