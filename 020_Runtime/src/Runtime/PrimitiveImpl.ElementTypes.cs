using System.Reflection.Adds;

namespace Ilrun
{
    internal static partial class PrimitiveImpl
    {
        /// <summary>A conversion to the primitive type an element type names (their values are the same).</summary>
        internal static PrimitiveValue ConvertUnsafe(PrimitiveValue pv, CorElementType elementType)
        {
            return ConvertUnsafe(pv, (PrimitiveType)elementType);
        }

        internal static int GetSize(CorElementType elementType)
        {
            return GetSize((PrimitiveType)elementType);
        }

        internal static bool IsValidPrimitiveType(CorElementType elementType)
        {
            return IsValidPrimitiveType((PrimitiveType)elementType);
        }

        internal static ulong GetValidMaskForType(CorElementType elementType)
        {
            return GetValidMaskForType((PrimitiveType)elementType);
        }

        /// <summary>The built-in type of a primitive type.</summary>
        internal static Microsoft.VisualStudio.Debugger.Metadata.Type GetBuiltInType(this ITypeUniverse universe, PrimitiveType primitiveType)
        {
            return universe.GetBuiltInType((CorElementType)primitiveType);
        }
    }
}
