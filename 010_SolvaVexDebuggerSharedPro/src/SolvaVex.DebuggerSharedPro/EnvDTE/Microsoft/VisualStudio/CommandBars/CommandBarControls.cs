/*
 * Declares the COM collection of command bar controls so that it can be walked with foreach.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.CommandBars
{
    [ComImport]
    [Guid("9F0A2735-2303-4E7B-82A9-21101530B842")]
    [DefaultMember("Item")]
    [TypeIdentifier]
    public interface CommandBarControls : _IVsMsoDispObj, IEnumerable
    {
        /// <summary>
        /// Dispatch ID -4 is the standard COM new-enumerator ID. The custom marshaler wraps the
        /// returned IEnumVARIANT as an IEnumerator, and new hides IEnumerable.GetEnumerator.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
