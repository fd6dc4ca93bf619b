using System;
using System.Collections.Generic;
using System.Reflection.Adds;

namespace Ilrun
{
    /// <summary>
    /// The element type of the built-in types of the system assembly, by full name (System.Int32 is I4).
    /// </summary>
    internal static class CorTypeMap
    {
        private static readonly Dictionary<string, CorElementType> s_byName = new Dictionary<string, CorElementType>(StringComparer.Ordinal)
        {
            { "System.Void", CorElementType.Void },
            { "System.Boolean", CorElementType.Bool },
            { "System.Char", CorElementType.Char },
            { "System.SByte", CorElementType.I1 },
            { "System.Byte", CorElementType.U1 },
            { "System.Int16", CorElementType.I2 },
            { "System.UInt16", CorElementType.U2 },
            { "System.Int32", CorElementType.I4 },
            { "System.UInt32", CorElementType.U4 },
            { "System.Int64", CorElementType.I8 },
            { "System.UInt64", CorElementType.U8 },
            { "System.Single", CorElementType.R4 },
            { "System.Double", CorElementType.R8 },
            { "System.String", CorElementType.String },
            { "System.IntPtr", CorElementType.I },
            { "System.UIntPtr", CorElementType.U },
            { "System.Object", CorElementType.Object },
            { "System.TypedReference", CorElementType.TypedByRef },
            { "System.Type", CorElementType.Type },
        };

        public static bool TryGetByName(string fullName, out CorElementType elementType)
        {
            if (fullName == null)
            {
                elementType = CorElementType.End;
                return false;
            }
            return s_byName.TryGetValue(fullName, out elementType);
        }

        public static bool ContainsName(string fullName)
        {
            return fullName != null && s_byName.ContainsKey(fullName);
        }
    }
}
