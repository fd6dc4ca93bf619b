using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.MetadataReader;
using System.Reflection.Adds;

namespace Ilrun
{
    /// <summary>
    /// A vector type whose element type is a <c>MetadataOnlyCommonType</c>, which is not normally valid
    /// for building a vector type in ILReader.
    /// </summary>
    internal class VectorType : MetadataOnlyVectorType, ITypeForInterpreter
    {
        internal VectorType(MetadataOnlyCommonType elementType)
            : base(elementType)
        {
        }

        /// <summary>
        /// Always true; the explicit implementation makes it visible only through
        /// ITypeForInterpreter.
        /// </summary>
        bool ITypeForInterpreter.IsVector
        {
            get { return true; }
        }
    }
}
