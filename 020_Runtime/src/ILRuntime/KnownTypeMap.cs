using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Adds;

namespace Ilrun
{
    /// <summary>
    /// The <see cref="KnownType"/> of a type, by its full name (System.Exception is KnownType.System_Exception).
    /// </summary>
    internal static class KnownTypeMap
    {
        private static readonly Dictionary<string, KnownType> s_byName = Build();

        public static bool TryGetByName(string fullName, out KnownType knownType)
        {
            if (fullName == null)
            {
                knownType = KnownType.Unknown;
                return false;
            }
            return s_byName.TryGetValue(fullName, out knownType);
        }

        private static Dictionary<string, KnownType> Build()
        {
            var result = new Dictionary<string, KnownType>(StringComparer.Ordinal);
            foreach (FieldInfo field in typeof(KnownType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var value = (KnownType)field.GetValue(null);
                string name = NameOf(field.Name);
                if (value != KnownType.Unknown && name != null && !result.ContainsKey(name))
                {
                    result.Add(name, value);
                }
            }
            return result;
        }

        /// <summary>System_Collections_Generic_List_ is System.Collections.Generic.List`1; names without a namespace prefix are aliases.</summary>
        private static string NameOf(string member)
        {
            if (!member.StartsWith("System_", StringComparison.Ordinal) && !member.StartsWith("System__", StringComparison.Ordinal))
            {
                return null;
            }
            string name = member.Replace("___", ".__").Replace("__", ".").Replace('_', '.');
            if (name.EndsWith(".T", StringComparison.Ordinal) || name.EndsWith(".1", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - 2) + "`1";
            }
            else if (name.EndsWith(".", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - 1) + "`1";
            }
            return name;
        }
    }
}
