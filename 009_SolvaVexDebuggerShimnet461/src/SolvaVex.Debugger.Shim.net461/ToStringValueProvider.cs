/*
 * Supplies an object's ToString result as a read-only value and exposes the parameterless ToString
 * method as its member.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Utilities;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public class ToStringValueProvider : IValueProvider
    {
        private readonly MethodInfo _methodInfo;

        public MemberInfo MemberInfo => _methodInfo;

        public ToStringValueProvider(Type objectType)
        {
            ValidationUtils.ArgumentNotNull(objectType, "objectType");
            
            // The lookup searches the type's hierarchy, so DeclaringType may be a base type such
            // as System.Object.
            _methodInfo = objectType.GetMethod("ToString", Type.EmptyTypes);
        }

        public void SetValue(object target, object value)
        {
            throw new NotSupportedException();
        }

        public object GetValue(object target)
        {
            try
            {
                return target.ToString();
            }
            catch (Exception)
            {
                // A throwing ToString yields "{Full.Type.Name}" instead of failing the object.
                return "{" + target.GetType().FullName + "}";
            }

        }
    }
}
