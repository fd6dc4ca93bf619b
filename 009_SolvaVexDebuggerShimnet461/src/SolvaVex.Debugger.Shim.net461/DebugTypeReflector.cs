using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Utilities;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    /// <summary>Reads the debugger attributes of a type, once per type.</summary>
    internal static class DebugTypeReflector
    {
        private static readonly ThreadSafeStore<Type, Type> ProxyTypes = new ThreadSafeStore<Type, Type>(FindDebuggerProxy);

        /// <summary>The type named by the type's [DebuggerTypeProxy], or null.</summary>
        public static Type GetDebuggerProxyFromAttribute(Type type)
        {
            return ProxyTypes.Get(type);
        }

        private static Type FindDebuggerProxy(Type type)
        {
            var attribute = type.GetCustomAttributes(typeof(DebuggerTypeProxyAttribute), false).Cast<DebuggerTypeProxyAttribute>().FirstOrDefault();
            if (attribute == null)
                return null;
            return Type.GetType(attribute.ProxyTypeName, false) ?? type.Assembly.GetType(attribute.ProxyTypeName, false);
        }
    }
}
